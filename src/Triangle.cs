using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace AirCombat3D
{
    //One right triangle of the ROAM binary tree over the terrain height grid.
    //Apex is the right angle, Left and Right end the hypotenuse.
    //LeftNeigh shares Apex-Left, RightNeigh shares Apex-Right, BottomNeigh shares Left-Right.
    class Triangle
    {
        /// <summary>
        /// Leaves at MaxLevel never split and keep a Roughness of 0.
        /// </summary>
        const int MaxLevel = 14;                    //level 14 is half a grid cell, no further split
        const int SplitMargin = 2 * MaxLevel + 2;   //most leaves one split can add with its forced splits
        /// <summary>
        /// A leaf splits above this priority and a diamond merges only below 0.15 * 0.6 = 0.09.
        /// Between the two, nothing changes, so a triangle near the threshold does not split and
        /// merge on alternate frames.
        /// </summary>
        const float SplitThreshold = 0.15f;
        const float MergeFactor = 0.6f;             //merge only well below the split threshold
        /// <summary>
        /// Roughness counts four times as much as hypotenuse length in Priority.
        /// </summary>
        const float RoughWeight = 4.0f;

        static int LeafCount;                       //leaves in the whole tree during an update
        /// <summary>
        /// Starts at 1 and only grows, so a Stamp of 0 (new triangles, or cleared in MakeChildren)
        /// never matches the current update.
        /// </summary>
        static int UpdateId = 1;

        public Vector3 apexPos;

        Triangle Parent;
        Triangle LeftChild;
        Triangle RightChild;
        Triangle LeftNeigh;
        Triangle RightNeigh;
        Triangle BottomNeigh;

        Point Apex;
        Point Left;
        Point Right;
        float[,] HeightMap;
        int Level;

        Vector3 Center;
        float Radius;
        float HypLength;
        float Roughness;
        BoundingBox Box;

        int NewIndex;                               //position in the new triangle list
        int Stamp;                                  //UpdateId of the update that put it there

        public Triangle()
        {
        }

        public Triangle(Triangle TheParent, Vector2 TheApex, Vector2 TheLeft, Vector2 TheRight, float[,] TheHeightMap, int TheLevel)
        {
            Parent = TheParent;
            Apex = new Point((int)TheApex.X, (int)TheApex.Y);
            Left = new Point((int)TheLeft.X, (int)TheLeft.Y);
            Right = new Point((int)TheRight.X, (int)TheRight.Y);
            HeightMap = TheHeightMap;
            Level = TheLevel;

            apexPos = WorldPos(Apex);
            Vector3 LeftPos = WorldPos(Left);
            Vector3 RightPos = WorldPos(Right);
            Center = (apexPos + LeftPos + RightPos) / 3f;
            // Bounding sphere around the centroid, so Priority can use the depth of its nearest
            // point.
            Radius = Math.Max(Vector3.Distance(Center, apexPos),
                Math.Max(Vector3.Distance(Center, LeftPos), Vector3.Distance(Center, RightPos)));
            HypLength = Vector3.Distance(LeftPos, RightPos);

            //Roughness: how far the hypotenuse midpoint is from the straight edge
            if (Level < MaxLevel)
            {
                Point Mid = new Point((Left.X + Right.X) / 2, (Left.Y + Right.Y) / 2);
                Roughness = Math.Abs(HeightMap[Mid.X, Mid.Y] - 0.5f * (LeftPos.Y + RightPos.Y));
            }

            //Bounding box over all grid heights of the triangle's square
            int MinX = Math.Min(Apex.X, Math.Min(Left.X, Right.X));
            int MaxX = Math.Max(Apex.X, Math.Max(Left.X, Right.X));
            int MinZ = Math.Min(Apex.Y, Math.Min(Left.Y, Right.Y));
            int MaxZ = Math.Max(Apex.Y, Math.Max(Left.Y, Right.Y));
            // The loop below runs at least once because Min <= Max, so the box always gets real
            // heights.
            float MinH = float.MaxValue;
            float MaxH = float.MinValue;
            for (int x = MinX; x <= MaxX; x++)
                for (int z = MinZ; z <= MaxZ; z++)
                {
                    MinH = Math.Min(MinH, HeightMap[x, z]);
                    MaxH = Math.Max(MaxH, HeightMap[x, z]);
                }
            // Grid row Y maps to world -Z, so MaxZ gives the smaller world Z corner.
            Box = new BoundingBox(new Vector3(MinX * TerrainGrid.GridCellWidth, MinH, -MaxZ * TerrainGrid.GridCellWidth),
                new Vector3(MaxX * TerrainGrid.GridCellWidth, MaxH, -MinZ * TerrainGrid.GridCellWidth));
        }

        public void AddNeighs(Triangle TheLeft, Triangle TheRight, Triangle TheBottom)
        {
            LeftNeigh = TheLeft;
            RightNeigh = TheRight;
            BottomNeigh = TheBottom;
        }

        //Apex, Right, Left is clockwise seen from above, like the strip order in TerrainGrid
        public void AddIndices(ref List<ushort> IndicesList)
        {
            IndicesList.Add(VertexIndex(Apex));
            IndicesList.Add(VertexIndex(Right));
            IndicesList.Add(VertexIndex(Left));
        }

        //Step 1: every current leaf goes to the split list or the remainder list
        public void CreateSplitList(ref Matrix Wvp, ref BoundingFrustum Frustum, ref Triangle[] SplitList,
            ref int NxtSplitList, ref Triangle[] RemainderList, ref int NxtRemainderList)
        {
            //First leaf of an update
            if (NxtSplitList == 0 && NxtRemainderList == 0)
            {
                // Callers must reset both counters to 0 before each update; that is how the first
                // leaf is detected.
                LeafCount = TerrainGrid.NxtTriangleList;
                // Stamps from earlier updates stop matching, so AddLeaves lists each leaf once
                // again in this update.
                UpdateId++;
            }
            if (LeftChild == null && Level < MaxLevel && Frustum.Intersects(Box) && Priority(ref Wvp) > SplitThreshold)
                SplitList[NxtSplitList++] = this;
            else
                RemainderList[NxtRemainderList++] = this;
        }

        //Step 2: split (unless a neighbour already forced it or the lists are full), then list the leaves
        public void ProcessSplitList(ref Triangle[] NewTriangleList, ref int NxtNewTriangleList)
        {
            // The forced splits of one Split can add up to SplitMargin leaves, so this check keeps
            // the new list within MaxListSize. Once the list is full, leaves are listed unsplit.
            if (LeftChild == null && LeafCount + SplitMargin <= TerrainGrid.MaxListSize)
                Split(ref NewTriangleList, ref NxtNewTriangleList);
            AddLeaves(ref NewTriangleList, ref NxtNewTriangleList);
        }

        //Step 3: leaves of a diamond that can merge go (once, through the parent) to the merge list
        public void CreateMergeList(ref Matrix Wvp, ref BoundingFrustum Frustum, ref Triangle[] MergeList,
            ref int NxtMergeList, ref Triangle[] LeftOverList, ref int NxtLeftOverList)
        {
            if (LeftChild == null && Parent != null && Parent.CanMerge(ref Wvp, ref Frustum))
            {
                // Only the left child lists the parent, so each parent goes to the merge list
                // once. The right child goes to neither list; it is listed when the parent merges
                // or is left as it is.
                if (Parent.LeftChild == this)
                    MergeList[NxtMergeList++] = Parent;
            }
            else
                LeftOverList[NxtLeftOverList++] = this;
        }

        //Step 4: merge the diamond, its partner may have done it already
        public void ProcessMergeList(ref Matrix Wvp, ref BoundingFrustum Frustum, ref Triangle[] NewTriangleList, ref int NxtNewTriangleList)
        {
            // Already merged as the bottom neighbour of another entry.
            if (LeftChild == null)
                return;
            Merge();
            AddLeaves(ref NewTriangleList, ref NxtNewTriangleList);
            // The partner half of the diamond merges too, so both sides of the shared hypotenuse
            // stay at one level.
            if (BottomNeigh != null && BottomNeigh.LeftChild != null)
            {
                BottomNeigh.Merge();
                BottomNeigh.AddLeaves(ref NewTriangleList, ref NxtNewTriangleList);
            }
        }

        //Step 5: everything else, including leaves force split in step 2
        public void ProcessLeftovers(ref Triangle[] NewTriangleList, ref int NxtNewTriangleList)
        {
            AddLeaves(ref NewTriangleList, ref NxtNewTriangleList);
        }

        Vector3 WorldPos(Point P)
        {
            return new Vector3(P.X * TerrainGrid.GridCellWidth, HeightMap[P.X, P.Y], -P.Y * TerrainGrid.GridCellWidth);
        }

        ushort VertexIndex(Point P)
        {
            // Row-major with GridWidth + 1 vertices per row, e.g. GridWidth 128 and point (3,2)
            // give 3 + 2 * 129 = 261. The cast wraps past 65535, so the grid must keep to 65536
            // vertices.
            return (ushort)(P.X + P.Y * (TerrainGrid.GridWidth + 1));
        }

        //Size and roughness against view depth
        float Priority(ref Matrix Wvp)
        {
            // W is the view depth under a perspective projection. Radius is taken off it to give
            // the nearest point of the sphere. Example: HypLength 10, Roughness 0.5, Depth 80 give
            // (10 + 2) / 80 = 0.15. The Max keeps the divisor at least 1 when the camera is inside
            // the sphere.
            float Depth = Vector4.Transform(Center, Wvp).W - Radius;
            return (HypLength + RoughWeight * Roughness) / Math.Max(Depth, 1f);
        }

        void AddLeaves(ref Triangle[] NewTriangleList, ref int NxtNewTriangleList)
        {
            if (LeftChild != null)
            {
                LeftChild.AddLeaves(ref NewTriangleList, ref NxtNewTriangleList);
                RightChild.AddLeaves(ref NewTriangleList, ref NxtNewTriangleList);
            }
            else if (Stamp != UpdateId)
            {
                NewIndex = NxtNewTriangleList;
                Stamp = UpdateId;
                NewTriangleList[NxtNewTriangleList++] = this;
            }
        }

        //Split with the bottom neighbour as a diamond, forcing a coarser bottom neighbour first
        void Split(ref Triangle[] NewTriangleList, ref int NxtNewTriangleList)
        {
            // A bottom neighbour that does not point back is coarser, so it is split first,
            // recursively. Its ReplaceNeigh call then makes BottomNeigh the same-level partner.
            if (BottomNeigh != null && BottomNeigh.BottomNeigh != this)
                BottomNeigh.Split(ref NewTriangleList, ref NxtNewTriangleList);
            MakeChildren(ref NewTriangleList, ref NxtNewTriangleList);
            if (BottomNeigh != null)
            {
                BottomNeigh.MakeChildren(ref NewTriangleList, ref NxtNewTriangleList);
                // The four children are cross-linked over the old shared hypotenuse.
                LeftChild.RightNeigh = BottomNeigh.RightChild;
                RightChild.LeftNeigh = BottomNeigh.LeftChild;
                BottomNeigh.LeftChild.RightNeigh = RightChild;
                BottomNeigh.RightChild.LeftNeigh = LeftChild;
            }
        }

        void MakeChildren(ref Triangle[] NewTriangleList, ref int NxtNewTriangleList)
        {
            Vector2 Mid = new Vector2((Left.X + Right.X) / 2, (Left.Y + Right.Y) / 2);
            LeftChild = new Triangle(this, Mid, new Vector2(Apex.X, Apex.Y), new Vector2(Left.X, Left.Y), HeightMap, Level + 1);
            RightChild = new Triangle(this, Mid, new Vector2(Right.X, Right.Y), new Vector2(Apex.X, Apex.Y), HeightMap, Level + 1);
            // A child's bottom edge is one of the parent's legs, so the bottom neighbour is the
            // parent's outer neighbour there. The outer RightNeigh/LeftNeigh stays null until the
            // diamond partner splits.
            LeftChild.AddNeighs(RightChild, null, LeftNeigh);
            RightChild.AddNeighs(null, LeftChild, RightNeigh);
            if (LeftNeigh != null)
                LeftNeigh.ReplaceNeigh(this, LeftChild);
            if (RightNeigh != null)
                RightNeigh.ReplaceNeigh(this, RightChild);
            // One leaf becomes two, a net gain of one.
            LeafCount++;

            //Already listed this update: the children take its place
            if (Stamp == UpdateId && NewIndex < NxtNewTriangleList && NewTriangleList[NewIndex] == this)
            {
                Stamp = 0;
                LeftChild.NewIndex = NewIndex;
                LeftChild.Stamp = UpdateId;
                NewTriangleList[NewIndex] = LeftChild;
                RightChild.AddLeaves(ref NewTriangleList, ref NxtNewTriangleList);
            }
        }

        void Merge()
        {
            // The children's bottom neighbours are the parent's outer neighbours, which
            // ReplaceNeigh kept up to date.
            LeftNeigh = LeftChild.BottomNeigh;
            RightNeigh = RightChild.BottomNeigh;
            if (LeftNeigh != null)
                LeftNeigh.ReplaceNeigh(LeftChild, this);
            if (RightNeigh != null)
                RightNeigh.ReplaceNeigh(RightChild, this);
            LeftChild = null;
            RightChild = null;
            LeafCount--;
        }

        void ReplaceNeigh(Triangle OldNeigh, Triangle NewNeigh)
        {
            // A triangle that is not a neighbour leaves everything unchanged.
            if (LeftNeigh == OldNeigh)
                LeftNeigh = NewNeigh;
            else if (RightNeigh == OldNeigh)
                RightNeigh = NewNeigh;
            else if (BottomNeigh == OldNeigh)
                BottomNeigh = NewNeigh;
        }

        //The diamond (this and its bottom neighbour) can merge when both sides are relaxed
        bool CanMerge(ref Matrix Wvp, ref BoundingFrustum Frustum)
        {
            if (!Relaxed(ref Wvp, ref Frustum))
                return false;
            // Without a bottom neighbour, at the grid edge, the triangle merges alone. Otherwise
            // the neighbour must be its same-level partner.
            return BottomNeigh == null || (BottomNeigh.BottomNeigh == this && BottomNeigh.Relaxed(ref Wvp, ref Frustum));
        }

        bool Relaxed(ref Matrix Wvp, ref BoundingFrustum Frustum)
        {
            // Merging is refused if a child's outer neighbour is split, because the merged edge
            // would face finer triangles.
            if (LeftChild == null || !LeftChild.FreeLeaf() || !RightChild.FreeLeaf())
                return false;
            return !Frustum.Intersects(Box) || Priority(ref Wvp) < SplitThreshold * MergeFactor;
        }

        //A leaf not listed yet whose outer neighbour is not split
        bool FreeLeaf()
        {
            // The Stamp test keeps leaves listed this update, such as ones just split in step 2,
            // from merging.
            return LeftChild == null && Stamp != UpdateId && (BottomNeigh == null || BottomNeigh.LeftChild == null);
        }
    }
}
