/*
 * Checks height-based world physics against one painted room. Before each test, the room's
 * compiled height markup is flattened with no exit asked for and registered as the only heightmap,
 * and it is cleared afterwards. Height lookups, downward casts, arc solving and projectile motion
 * therefore all read the same ground. Two helpers turn cell coordinates into game-space points and
 * build a projectile whose ground hits collect in a list. The last tests build heightmaps straight
 * from the markup tiles and from the compiled markup, then compare them cell by cell, including
 * the cells hidden behind the plateau and a stray surface tile.
 */
using System.Collections.Generic;
using MelbeTiaGames.Host;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.World
{
    public class HeightPhysicsTests : EngineTest
    {
        /// <summary>
        /// Game height of the plateau, two height layers of WorldPhysics.HeightPerLayer each. Cast,
        /// hit, grounded and snapped heights are compared with it to three decimals.
        /// </summary>
        private static readonly float Plateau = 2 * WorldPhysics.HeightPerLayer;

        /// <summary>
        /// xUnit makes a new instance for every test, so this runs before each one. Clearing first
        /// keeps heightmaps left by an earlier test out of every lookup.
        /// </summary>
        public HeightPhysicsTests()
        {
            // The painted room's heights (plateau 2 layers high at cells 3..6 x 3..5, its north door
            // closed) are the world's ground, 16 units a cell from the origin.
            WorldPhysics.ClearHeightMaps();
            CompiledMarkupMapGroup compiled = CompiledMarkupMapGroup.ExtractFromMarkupMapComponent(WorldFixture.PaintedMarkup());
            // The 10x8 target matches the painted room in cells. Flattening with RoomWalls.None at
            // a zero offset is the closed-door case, in which the north door gap is raised as in
            // the room tile tests.
            var heights = new CompiledHeightMarkupMap(new Vector2Int(10, 8));
            compiled.FlattenHeightMarkupForExits(ref heights, RoomWalls.None, Vector3Int.zero);
            WorldPhysics.AddHeightMap(new CompiledHeightMarkupMapBasedHeightmap(Vector3.zero, heights));
            SingletonAssets.BuildSurfaceManager();
        }

        public override void Dispose()
        {
            // Runs even after a failed test, so the next constructor never finds this test's
            // heightmap still registered. The base disposal follows.
            WorldPhysics.ClearHeightMaps();
            base.Dispose();
        }

        /// <summary>
        /// Scales cell coordinates by 16 into game space, so half values pick cell centres: (4.5,
        /// 4.5) becomes (72, 72). height is passed through as the point's game height.
        /// </summary>
        private static TopDown2DVector Cell(float x, float y, float height = 0f)
        {
            return TopDown2DVector.FromGameSpace(new Vector2(x * 16f, y * 16f), height);
        }

        /// <summary>
        /// The prefab's serialized base config sets updateEveryFrame, a gravity scale of 1 and a
        /// mass of 1, plus the given restitution. Each HitGround appends the hit position to hits,
        /// so callers count landings by the list's length.
        /// </summary>
        private static ProjectileController2D Projectile(TopDown2DVector at, float restitution, List<TopDown2DVector> hits)
        {
            GameObject prefab = Objects.Prefab("Shot", go =>
            {
                go.AddComponent<Node>();
                go.AddComponent<ProjectileController2D>().Set("physicsTransform", go.transform).Set("configBase2d", Serialized.New(typeof(BaseController2D), "configBase2d",
                    "updateEveryFrame", true, "gravityScale", 1f, "restitution", restitution, "mass", 1f));
            });
            var shot = Object.Instantiate(prefab, at.WorldSpaceVector, Quaternion.identity).GetComponent<ProjectileController2D>();
            shot.HitGround += (sender, args) => hits.Add(args.HitPosition2D);
            return shot;
        }

        [Fact]
        public void ShotOnATrajectoryLandsOnThePlateauItAimsAt()
        {
            // A single tuple compares four lookups. Open floor reads 0 and the plateau centre
            // reads Plateau. Row 6 behind the plateau is invalid because the plateau hides it. A
            // point at cell x 20, past the 10-cell width, reads 0.
            Assert.Equal((0f, Plateau, WorldPhysics.InvalidHeight, 0f), (WorldPhysics.GetHeightAtPosition(Cell(1.5f, 4.5f)), WorldPhysics.GetHeightAtPosition(Cell(4.5f, 4.5f)),
                WorldPhysics.GetHeightAtPosition(Cell(4.5f, 6.5f)), WorldPhysics.GetHeightAtPosition(Cell(20f, 4.5f))));
            // Casting down from 100 units over the plateau, with no lower limit, must stop on the
            // plateau top.
            HeightMapCastHit down = WorldPhysics.ZCastAtGamePoint(Cell(4.5f, 4.5f, 100f), float.NegativeInfinity);
            Assert.True(down.IsHit);
            Assert.Equal(Plateau, down.Position2D.GameHeight, 3);

            // The shot goes from cell x 1.5 (24 units) to the plateau at cell x 5 (80 units), 56
            // units along x at height Plateau. At speed 200 no arc reaches it, so IsValid is false
            // and asking for HighArc throws. At 300 both arcs exist, and the high one is steeper.
            TopDown2DVector from = Cell(1.5f, 4.5f);
            TopDown2DVector to = Cell(5f, 4.5f, Plateau);
            var trajectory = new Trajectory(from, to, 1f);
            trajectory.CalculateTrajectoryForSpeed(200f);
            Assert.False(trajectory.IsValid);
            Assert.Throws<System.Exception>(() => trajectory.HighArc);
            trajectory.CalculateTrajectoryForSpeed(300f);
            Assert.True(trajectory.IsValid);
            Assert.True(trajectory.HighArc.Angle > trajectory.LowArc.Angle);

            var hits = new List<TopDown2DVector>();
            ProjectileController2D shot = HeightPhysicsTests.Projectile(from, 0f, hits);
            EngineLoop.RunFrame();
            // The high arc's launch velocity is split: its x part is the speed along the
            // trajectory's normalised ground direction, and its y part is the vertical speed.
            shot.SetVelocityXY(((Vector2)trajectory.Direction).normalized, trajectory.HighArc.LaunchVelocity.x);
            shot.SetVerticalSpeed(trajectory.HighArc.LaunchVelocity.y);
            float launched = Time.time;
            // Steps up to 300 frames, stopping at the first reported ground hit. Time from launch
            // is then compared with the arc's flight time to one decimal place.
            RunUntil(() => hits.Count > 0, 300);

            // It comes down where and when the arc says, on the plateau, and stays there.
            Assert.Equal(trajectory.HighArc.Time, Time.time - launched, 1);
            // The landing x must equal the target's x to the nearest unit, and the landing height
            // must be the plateau top.
            Assert.Equal(to.GameSpaceXY.x, hits[0].GameSpaceXY.x, 0);
            Assert.Equal(Plateau, hits[0].GameHeight, 3);
            // After horizontal motion stops and five frames pass, the shot must rest grounded at
            // plateau height, with no second hit event.
            shot.SetVelocityXY(Vector2.right, 0f);
            EngineLoop.RunFrames(5);
            Assert.True(shot.IsGrounded);
            Assert.Equal(Plateau, shot.GroundHeight, 3);
            Assert.Single(hits);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void DroppedShotBouncesByItsRestitutionAndOneInsideAWallPopsOut()
        {
            var hits = new List<TopDown2DVector>();
            ProjectileController2D ball = HeightPhysicsTests.Projectile(Cell(1.5f, 1.5f), 0.5f, hits);
            EngineLoop.RunFrame();
            // Over open floor the ground is 0, so snapping to height 40 puts the ball 40 units off
            // the ground, the first drop.
            ball.SnapToPosition(Cell(1.5f, 1.5f, 40f));
            Assert.Equal(40f, ball.HeightOffGround, 3);
            var apexes = new List<float>();
            float apex = 0f;
            // Tracks the highest point since the last hit. When hits grows, that maximum is stored
            // as the apex of the fall that just ended, and the tracker resets. The loop stops at
            // four apexes or after 200 frames.
            for (int frame = 0; frame < 200 && apexes.Count < 4; frame++)
            {
                int before = hits.Count;
                EngineLoop.RunFrame();
                apex = Mathf.Max(apex, ball.HeightOffGround);
                if (hits.Count > before)
                {
                    apexes.Add(apex);
                    apex = 0f;
                }
            }

            // Restitution 0.5 halves the speed at each bounce, so each rise is a quarter of the one before.
            Assert.Equal(4, apexes.Count);
            Assert.Equal(40f, apexes[0], 0);
            for (int i = 1; i < apexes.Count; i++)
            {
                // The quarter ratio is checked loosely, as 0.2 to 0.3, to allow for frame
                // stepping. From 40 the apexes run about 40, 10, 2.5 and 0.6.
                Assert.InRange(apexes[i] / apexes[i - 1], 0.2f, 0.3f);
            }

            // The row behind the plateau is hidden by it: a shot put there is pushed north onto the
            // first ground in sight, the closed north door as high as the plateau.
            ProjectileController2D lost = HeightPhysicsTests.Projectile(Cell(4.5f, 6.5f), 0f, new List<TopDown2DVector>());
            EngineLoop.RunFrames(2);
            TopDown2DVector at = lost.Root.TopDownPosition;
            // 7 * 16 = 112 is the south edge of row 7, the door row just north of hidden row 6.
            // The shot must end there at plateau height.
            Assert.Equal(7 * 16f, at.GameSpaceXY.y, 3);
            Assert.Equal(Plateau, at.GameHeight, 3);
            Assert.Equal(Plateau, lost.GroundHeight, 3);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void HeightmapsFromMarkupTilesAndFromCompiledMarkupAgreeOnHeightsAndHiddenCells()
        {
            MarkupMapGroup markup = WorldFixture.PaintedMarkup();
            var fromTiles = new TileBasedHeightMap(Vector3.zero, markup.BaseHeightMarkupMap);
            var fromCompiled = new CompiledHeightMarkupMapBasedHeightmap(Vector3.zero, CompiledMarkupMapGroup.ExtractFromMarkupMapComponent(markup).GetCompiledHeightMarkupForExit(RoomWalls.None));
            // Width and Height are in game units, 10 by 8 cells at 16 each. The layers span 0 to
            // 2.
            Assert.Equal((160, 128, 2, 0), (fromTiles.Width, fromTiles.Height, fromTiles.MaxHeightLayer, fromTiles.MinHeightLayer));
            for (int x = 0; x < 10; x++)
            {
                for (int y = 0; y < 8; y++)
                {
                    // Columns 3 to 6 are layer 2 in rows 3 to 5 and invalid in rows 6 and 7, which
                    // the plateau hides. Every other cell is 0. For example (4, 7) is invalid
                    // here, while the flattened closed-door map of the constructor raises it.
                    float expected = x >= 3 && x <= 6 ? (y >= 3 && y <= 5 ? 2f : y >= 6 ? HeightMap.InvalidHeightLayer : 0f) : 0f;
                    Assert.Equal(expected, fromTiles.GetHeightLayerAtWorldPoint(Cell(x + 0.5f, y + 0.5f)));
                    Assert.Equal(expected, fromCompiled.GetHeightLayerAtWorldPoint(Cell(x + 0.5f, y + 0.5f)));
                }
            }

            // Bounds are in game units from the origin. -1 lies outside, while (159, 127) is the
            // last unit inside 160 by 128.
            Assert.False(fromTiles.IsCoordinateInBounds(new Vector2(-1f, 5f)));
            Assert.True(fromCompiled.IsCoordinateInBounds(new Vector2(159f, 127f)));
        }

        [Fact]
        public void HeightmapFromMarkupTilesReadsAStrayNonHeightTileAsEmptyGround()
        {
            MarkupMapGroup markup = WorldFixture.PaintedMarkup();
            markup.BaseHeightMarkupMap.SetTile(new Vector3Int(1, 1, 1), Objects.Asset<SurfaceMarkupTile>("DirtMarkup"));
            var fromTiles = new TileBasedHeightMap(Vector3.zero, markup.BaseHeightMarkupMap);
            // A dirt surface tile placed in the height layer at cell (1, 1) reads as layer 0, and
            // the plateau still reads 2.
            Assert.Equal(0f, fromTiles.GetHeightLayerAtWorldPoint(Cell(1.5f, 1.5f)));
            Assert.Equal(2f, fromTiles.GetHeightLayerAtWorldPoint(Cell(4.5f, 4.5f)));
        }
    }
}
