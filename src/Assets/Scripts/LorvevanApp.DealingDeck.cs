/*
 * Builds a shuffled tile deck and deals from it, redrawing the table after each step.
 * InitDealingDeck shuffles four copies of each of 34 faces, places four flower tiles at fixed deck
 * positions, and resets the per-seat face lists and buntut state. It must run before DealToSeat
 * and RebuildFlowerScene, which read dealingDeck and dealingTileFaces. Both of those wrap their
 * table.Place calls in BeginLayout and EndLayout, redraw the wall, buntut tiles and every seat's
 * rack, and then call RefreshCounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelvoTec.Cast;

namespace SelvoTec
{
    public partial class LorvevanApp : MonoBehaviour
    {
        void InitDealingDeck(System.Random rng)
        {
            var core = new List<string>();
            foreach (var face in new[] { "1m", "2m", "3m", "4m", "5m", "6m", "7m", "8m", "9m",
                "1p", "2p", "3p", "4p", "5p", "6p", "7p", "8p", "9p",
                "1s", "2s", "3s", "4s", "5s", "6s", "7s", "8s", "9s",
                "E", "S", "W", "N", "C", "F", "P" })
                for (int copy = 0; copy < 4; copy++) core.Add(face);
            // Fisher–Yates shuffle: j is drawn from 0 to i inclusive, so every ordering of the 136
            // tiles is equally likely.
            for (int i = core.Count - 1; i > 0; i--) { int j = rng.Next(i + 1); (core[i], core[j]) = (core[j], core[i]); }
            string[] flowers = { "plum", "orchid", "bamboo", "spring" };
            var flowerSlots = new int[] { 2, 6, 10, 14 };
            dealingDeck = new List<string>();
            int corePos = 0, flowerPos = 0;
            // Adding 4 gives 140 slots, so every core tile and every flower is placed.
            int totalSlots = core.Count + 4;
            for (int slot = 0; slot < totalSlots; slot++)
            {
                // Flowers land at deck indices 2, 6, 10 and 14, and core tiles fill the gaps. For
                // example, slot 2 gets plum and slot 3 gets core[2].
                if (flowerPos < 4 && slot == flowerSlots[flowerPos])
                { dealingDeck.Add(flowers[flowerPos]); flowerPos++; }
                else if (corePos < core.Count)
                { dealingDeck.Add(core[corePos]); corePos++; }
            }
            dealingTileFaces = new List<string>[4];
            for (int i = 0; i < 4; i++) dealingTileFaces[i] = new List<string>();
            buntutTaken = 0;
            currentBuntutStack = buntutDestStack;
            buntutConsumedWallSlots = new HashSet<int>();
        }

        void DealToSeat(int rel, int count)
        {
            // Rounds up to whole pairs: a count of 3 gives 2, and a count of 4 also gives 2.
            int transferPairs = (count + 1) / 2;
            dealingHead += transferPairs;
            for (int k = 0; k < count; k++)
            {
                // When the deck is empty, "1m" is dealt, so the seat's face list still grows by
                // count.
                string face = dealingDeck.Count > 0 ? dealingDeck[0] : "1m";
                if (dealingDeck.Count > 0) dealingDeck.RemoveAt(0);
                dealingTileFaces[rel].Add(face);
            }
            dealingCount[rel] += count;
            table.BeginLayout();
            table.Wall(RemainingSlots(), 0);
            PlaceBuntutTiles();
            for (int seat = 0; seat < 4; seat++)
            {
                int cnt = dealingCount[seat]; if (cnt <= 0) continue;
                for (int k = 0; k < cnt; k++)
                {
                    // Centres the rack on zero. With cnt 4, k=0 gives -0.54 and k=3 gives 0.54.
                    float slotX = (k - (cnt - 1) / 2f) * 0.36f;
                    string face = k < dealingTileFaces[seat].Count ? dealingTileFaces[seat][k] : "E";
                    // Only the last four tiles in a seat's rack pass true here.
                    bool settled = k >= cnt - 4;
                    // Seat 0 is tilted 25° on x. Seats 0 to 3 are yawed 0, -90, 180 and 90
                    // degrees.
                    var rackRotation = Quaternion.Euler(seat == 0 ? 25f : 0f, seat == 2 ? 180f : seat == 3 ? 90f : seat == 1 ? -90f : 0f, 0f);
                    table.Place($"dealt:{seat}:{k}", face, table.SeatPosition(seat, slotX), rackRotation, false, 0.82f, settled, 0f);
                }
            }
            table.EndLayout();
            RefreshCounts();
        }

        Vector3 FlowerCorner(int rel, int idx)
        {
            // Each further flower shifts 0.4 along that seat's edge from its corner.
            float far = idx * 0.4f;
            switch (rel)
            {
                case 2: return new Vector3(-2.1f + far, table.SurfaceY, 2.1f);
                case 1: return new Vector3(2.1f, table.SurfaceY, 2.1f - far);
                case 0: return new Vector3(2.1f - far, table.SurfaceY, -2.1f);
                default: return new Vector3(-2.1f, table.SurfaceY, -2.1f + far);
            }
        }

        void RebuildFlowerScene(List<(int seat, string face)> opened)
        {
            table.BeginLayout();
            table.Wall(RemainingSlots(), 0);
            PlaceBuntutDynamic(buntutTaken);
            for (int i = 0; i < opened.Count; i++)
            {
                var (rel, face) = opened[i];
                // Counts earlier flowers from the same seat. For opened [(1,a),(3,b),(1,c)], tile
                // c gets nth 1.
                int nth = opened.Take(i + 1).Count(x => x.seat == rel) - 1;
                table.Place($"flower:p{rel}:{nth}", face, FlowerCorner(rel, nth),
                    Quaternion.Euler(90f, 0f, 0f), false, 0.82f, true, 0f);
            }
            for (int seat = 0; seat < 4; seat++)
            {
                int cnt = dealingCount[seat]; if (cnt <= 0) continue;
                for (int k = 0; k < cnt; k++)
                {
                    float slotX = (k - (cnt - 1) / 2f) * 0.36f;
                    string face = k < dealingTileFaces[seat].Count ? dealingTileFaces[seat][k] : "E";
                    var rackRotation = Quaternion.Euler(seat == 0 ? 25f : 0f, seat == 2 ? 180f : seat == 3 ? 90f : seat == 1 ? -90f : 0f, 0f);
                    // Unlike DealToSeat, every rack tile here passes false in the settled
                    // position.
                    table.Place($"dealt:{seat}:{k}", face, table.SeatPosition(seat, slotX), rackRotation, false, 0.82f, false, 0f);
                }
            }
            table.EndLayout();
            RefreshCounts();
        }
    }
}
