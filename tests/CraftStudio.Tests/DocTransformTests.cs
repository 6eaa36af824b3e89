using System;
using System.IO;
using CraftStudioServer;
using NuclearOT;
using Xunit;

namespace CraftStudio.Tests
{
    // The rules the document, script and whiteboard edits rest on: the server's OTInstance history over NuclearOT transforms
    public class DocTransformTests
    {
        /// <summary>
        /// Operation type bytes as they appear in the stream.
        /// </summary>
        const byte Insert = 0, Delete = 1;

        // A transform as a client writes it: parent state, then (type, position, site, character) operations
        static DocTransform Ops(int _iParentStateIndex, ushort _uiSite, params (byte type, int position, char character)[] _ops)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(_iParentStateIndex);
            writer.Write(_ops.Length);
            foreach (var op in _ops)
            {
                writer.Write(op.type);
                writer.Write(op.position);
                writer.Write(_uiSite);
                // Only inserts carry a character, so the character given with a Delete is never
                // written.
                if (op.type == Insert) writer.Write((ushort)op.character);
            }
            stream.Position = 0;
            return DocTransform.Deserialize(new BinaryReader(stream));
        }

        // Member 1 and member 2 edit "abcd" at once; the server applies member 1's first. Member 2 then rebases member 1's over its own.
        static void AssertConverges(DocTransform _first, DocTransform _second, string _strExpected)
        {
            OTInstance instance = new OTInstance();
            // Server order: member 1's transform becomes state 1, and member 2's, written against
            // state 0, is rebased over it.
            string strServer = instance.ApplyClientTransform(_first, 1).Apply("abcd");
            strServer = instance.ApplyClientTransform(_second, 2).Apply(strServer);

            DocTransform firstAtSecond = _first.Clone();
            firstAtSecond.Transform(_second);
            // Member 2's order must produce the same text as the server's order.
            Assert.Equal(strServer, firstAtSecond.Apply(_second.Apply("abcd")));
            Assert.Equal(_strExpected, strServer);
        }

        [Fact]
        public void ConcurrentEditsConverge()
        {
            // Both insert at 2; member 1's X was applied first and stays in front: "abXYcd".
            AssertConverges(Ops(0, 1, (Insert, 2, 'X')), Ops(0, 2, (Insert, 2, 'Y')), "abXYcd");
            // Member 2 deletes b and c, and X lands between them, so only X is left between a and
            // d: "aXd".
            AssertConverges(Ops(0, 1, (Insert, 2, 'X')), Ops(0, 2, (Delete, 1, ' '), (Delete, 1, ' ')), "aXd");
            // Both delete b. The shared delete takes effect once, and Z goes first: "Zacd".
            AssertConverges(Ops(0, 1, (Delete, 1, ' ')), Ops(0, 2, (Delete, 1, ' '), (Insert, 0, 'Z')), "Zacd");
        }

        [Fact]
        public void CaretMovesWithAConcurrentInsertBeforeIt()
        {
            OTInstance instance = new OTInstance();
            // "abcd" becomes "aXbYcd". X lands before both caret ends. Y lands at the caret start,
            // so only the end moves past it: 2..3 becomes 3..5.
            instance.ApplyClientTransform(Ops(0, 1, (Insert, 1, 'X'), (Insert, 3, 'Y')), 1);
            int iStart = 2, iEnd = 3;
            instance.TransformCaret(0, ref iStart, ref iEnd, 2);
            Assert.Equal((3, 5), (iStart, iEnd));
        }

        [Fact]
        public void TransformFromAnotherSiteOrAFutureStateIsRefused()
        {
            OTInstance instance = new OTInstance();
            // The operations carry site 1 but are sent as member 2.
            Assert.Throws<InvalidOperationException>(() => instance.ApplyClientTransform(Ops(0, 1, (Insert, 0, 'X')), 2));
            // Parent state 1 does not exist yet; only state 0 does.
            Assert.Throws<InvalidOperationException>(() => instance.ApplyClientTransform(Ops(1, 2, (Insert, 0, 'X')), 2));
        }

        [Fact]
        public void TransformSurvivesSerializeThenDeserialize()
        {
            // '\0' and 'é' check that characters outside plain ASCII survive as ushort.
            DocTransform transform = Ops(4, 3, (Insert, 1, '\0'), (Delete, 0, ' '), (Insert, 2, 'é'));
            MemoryStream stream = new MemoryStream();
            transform.Serialize(new BinaryWriter(stream));
            stream.Position = 0;
            DocTransform copy = DocTransform.Deserialize(new BinaryReader(stream));
            Assert.Equal(4, copy.ParentStateIndex);
            // The copy is compared by what it does to a text, not by equality.
            Assert.Equal(transform.Apply("\0p\u0001"), copy.Apply("\0p\u0001"));
            Assert.True(copy.CheckSite(3));
        }
    }
}
