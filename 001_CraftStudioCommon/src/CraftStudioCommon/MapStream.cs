/*
 * Hands out the map's chunk positions one at a time, in an order set by the caller, and remembers
 * which positions it has already handed out. AddAllChunksToQueue or SetupChunkQueue fills the
 * queue with positions not yet sent, replacing whatever was queued before. GetChunkFromQueue then
 * takes positions from the front, marks them as sent and looks up their chunk. Nothing here
 * removes a position from the sent set, so each position is handed out at most once per MapStream.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CraftStudioCommon;
using CraftStudioCommon.Serialization;
using CraftStudioCommon.ProjectData;

namespace CraftStudioCommon
{
    public class MapStream
    {
        /// <summary>
        /// Positions already returned by GetChunkFromQueue; both queue builders skip them.
        /// </summary>
        protected HashSet<IntVector3> mSentChunks; 
        private Queue<IntVector3> mChunkQueue;

        public uint ChunkQueueSize { get { return (uint)this.mChunkQueue.Count; } }
        public bool IsChunkQueueEmpty { get { return this.mChunkQueue.Count == 0; } }

        protected MapChunks MapChunks { get; private set; }

        public MapStream(MapChunks _mapChunks)
        {
            this.MapChunks = _mapChunks;
            this.mSentChunks = new HashSet<IntVector3>();
            this.mChunkQueue = new Queue<IntVector3>();
        }

        public bool AddAllChunksToQueue()
        {
            this.mChunkQueue.Clear();
            foreach (IntVector3 ePos in this.MapChunks.Keys)
            {
                if (!this.mSentChunks.Contains(ePos))
                {
                    this.mChunkQueue.Enqueue(ePos);
                }
            }

            return this.mChunkQueue.Count > 0;
        }

        public bool SetupChunkQueue(IntVector3 _cubeCenterChunk, IntVector3 _cubeChunkDistance)
        {
            // dequeue all previous elements
            mChunkQueue.Clear();

            // create a list from a cube of chunks
            List<IntVector3> pChunksInChunkCube = new List<IntVector3>();
            // Example: center (5,0,5) and distance (1,1,1) give corner (4,-1,4) and a size of 3 on
            // each axis, so the loops visit the 27 positions from (4,-1,4) to (6,1,6).
            IntVector3 vCornerChunk = _cubeCenterChunk - _cubeChunkDistance;
            int iXSize = 1 + (_cubeChunkDistance.X * 2);
            int iYSize = 1 + (_cubeChunkDistance.Y * 2);
            int iZSize = 1 + (_cubeChunkDistance.Z * 2);

            for(int iZ = 0; iZ < iZSize; ++iZ)
            {
                for(int iY = 0; iY < iYSize; ++iY)
                {
                    for(int iX = 0; iX < iXSize; ++iX)
                    {
                        IntVector3 vCurrent = vCornerChunk + new IntVector3(iX, iY, iZ);
                        // A position is queued whether or not MapChunks holds a chunk there, so
                        // GetChunkFromQueue may be asked for a position that has no chunk.
                        if (!this.mSentChunks.Contains(vCurrent))
                        {
                            pChunksInChunkCube.Add(vCurrent);
                        }
                    }
                }
            }

            // sort the list by distance to center chunk
            pChunksInChunkCube.Sort(delegate(IntVector3 _a, IntVector3 _b)
            {
                // Sorting by squared offset puts the center first, then its six face neighbours at
                // 1, then edge neighbours at 2. List.Sort is not stable, so positions at equal
                // distance may come out in any order.
                Vector3 vA = (_a - _cubeCenterChunk).ToVector3();
                Vector3 vB = (_b - _cubeCenterChunk).ToVector3();
                float fSqLengthA = vA.X * vA.X + vA.Y * vA.Y + vA.Z * vA.Z;
                float fSqLengthB = vB.X * vB.X + vB.Y * vB.Y + vB.Z * vB.Z;
                return fSqLengthA.CompareTo(fSqLengthB);
            }
            );
            
            // refill the queue with the sorted list
            if (pChunksInChunkCube.Count > 0)
            {
                this.mChunkQueue = new Queue<IntVector3>(pChunksInChunkCube);
            }

            return mChunkQueue.Count > 0;
        }

        public IntVector3 GetChunkFromQueue(out MapChunk _chunk)
        {
            // Dequeue throws on an empty queue, so callers check IsChunkQueueEmpty first. The
            // position is marked as sent before the lookup, so it is not queued again even when no
            // chunk exists there.
            IntVector3 vChunkID = this.mChunkQueue.Dequeue();
            this.mSentChunks.Add(vChunkID);
            this.MapChunks.TryGetValue(vChunkID, out _chunk);
            return vChunkID;
        }
    }
}
