/*
 * Keeps the server's ordered history of document transforms for one shared text and rebases each
 * incoming client transform onto the latest state. Entry k took the document from state k-1 to
 * state k, with entry 0 an empty placeholder, so the current state index is Count - 1.
 * ApplyClientTransform grows this list, and TransformCaret walks the same list to bring a caret
 * from an older state up to the current one.
 */
using System;
using System.Collections.Generic;
using NuclearOT;

namespace CraftStudioServer
{
    public class OTInstance
    {
        List<DocTransform> mlTransforms;
        
        public OTInstance()
        {
            mlTransforms = new List<DocTransform>();
            mlTransforms.Add(new DocTransform(0)); // The current document state will always be last transform in the list
        }
        
        /// <summary>
        /// Returns a rebased copy appended as the new latest entry; the argument is not changed.
        /// </summary>
        public DocTransform ApplyClientTransform(DocTransform _transform, ushort _uiMemberId)
        {
            // Not possible
            if (_transform.ParentStateIndex >= mlTransforms.Count)
            {
                // The parent state does not exist yet: with 4 entries, states 0 to 3 exist and
                // parent 4 is refused.
                throw new InvalidOperationException();
            }
            
            // Invalid site
            if (!_transform.CheckSite(_uiMemberId))
            {
                // Every operation must carry the sender's member id; a transform with no
                // operations passes.
                throw new InvalidOperationException();
            }
            
            DocTransform result = _transform.Clone();
            
            // Apply transforms that happened after this one arrived to the server
            while (result.ParentStateIndex < mlTransforms.Count - 1)
            {
                // Each step rebases over the transform that followed the current parent, and
                // Transform raises ParentStateIndex by one. Example: 5 entries and parent 2 rebase
                // over entries 3 and 4, ending at parent 4.
                result.Transform(mlTransforms[result.ParentStateIndex + 1]);
            }
            
            mlTransforms.Add(result);
            
            return result;
        }
        
        /// <summary>
        /// The caret offsets are in state _iStateIndex; entries after it are applied in order, e.g.
        /// state 2 with 5 entries applies entries 3 and 4. _iStateIndex is by value, so the
        /// caller's copy does not move.
        /// </summary>
        public void TransformCaret(int _iStateIndex, ref int _iStartOffset, ref int _iEndOffset, ushort _uiMemberId)
        {
            for (; _iStateIndex < mlTransforms.Count - 1; _iStateIndex++)
            {
                mlTransforms[_iStateIndex + 1].TransformCaret(ref _iStartOffset, ref _iEndOffset, _uiMemberId);
            }
        }
    }
}
