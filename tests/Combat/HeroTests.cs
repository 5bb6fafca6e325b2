using System;
using System.Reflection;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tools;
using Rewired;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Combat
{
    /// <summary>
    /// Job 18: input and hero control.
    /// </summary>
    public class HeroTests : ArenaTest
    {
        /// <summary>
        /// The arena spawns the hero for the primary player; its BrainHumanHero reads the player's gamepad: the
        /// stick moves the hero that way, a stick inside the dead zone does not, a tap of Attack swings.
        /// </summary>
        [Fact]
        public void GamepadMovesAndSwingsTheHero()
        {
            Enum swing = Arena.Id(typeof(Hero), "AttackAnimID", "SwingB");
            Enum move = Arena.Id(typeof(Fighter), "AnimID", "Move");
            AnimTemplate anims = Arena.Anims((swing, 0.3f, false), (move, 1f, true));
            anims.GetAnimFromEnum(move).Set("motionCurve", Curve.CreateCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f)));
            Hero heroPrefab = Arena.Hero(hero => hero.Set("currentAnimTemplate", anims).Get<Attack.EnumKeyedListAttack>("attacks")[Fighter.AttackType.Melee2] =
                Objects.Asset<Attack>("SwingB").Set("animationEnum", (EnumerationEntry)swing));
            Joystick pad = ReInput.controllers.AddJoystick("Pad");
            Hero hero = Arena.Level(heroPrefab).LastSpawnedHero;
            Rewired.Player input = ReInput.players.GetPlayer(0);
            input.SetButton(RewiredConsts.Action.UseWidget, true, pad);
            input.SetButton(RewiredConsts.Action.UseWidget, false);
            Rigidbody2D body = hero.GetComponent<Rigidbody2D>();

            input.SetAxis(RewiredConsts.Action.FighterMoveX, 0.1f);
            EngineLoop.RunFrames(10);
            Assert.Equal(Vector2.zero, body.velocity);

            input.SetAxis(RewiredConsts.Action.FighterMoveX, 1f);
            EngineLoop.RunFrames(20);
            Assert.Contains("Moving", Arena.State(hero));
            Assert.Equal(60f, body.velocity.x, 1);
            Assert.Equal(0f, body.velocity.y, 1);
            Assert.Equal(0f, hero.Root.FaceHeading, 0);

            input.SetAxis(RewiredConsts.Action.FighterMoveX, 0f);
            input.SetButton(RewiredConsts.Action.Attack, true, pad);
            EngineLoop.RunFrame();
            input.SetButton(RewiredConsts.Action.Attack, false);
            EngineLoop.RunFrame();
            Assert.Contains("Attack", Arena.State(hero));
            Assert.Equal(Fighter.AttackType.Melee2, hero.CurrentAttackType);
            RunUntil(() => Arena.State(hero).Contains("Idle"), 60);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// While something takes control of the hero's brain (as cinematics do), the player's stick does nothing; a
        /// second taker waits its turn and gets control on the first release; after the last release the stick
        /// drives the hero again.
        /// </summary>
        [Fact]
        public void BrainIgnoresInputWhileOthersControlItInTurn()
        {
            Joystick pad = ReInput.controllers.AddJoystick("Pad");
            Hero hero = Arena.Level(Arena.Hero()).LastSpawnedHero;
            Rewired.Player input = ReInput.players.GetPlayer(0);
            input.SetButton(RewiredConsts.Action.UseWidget, true, pad);
            input.SetAxis(RewiredConsts.Action.FighterMoveX, 1f);
            Node first = new GameObject("FirstCinematic").AddComponent<Node>();
            Node second = new GameObject("SecondCinematic").AddComponent<Node>();

            hero.Brain.SendMsg(new Brain.Messages.PauseControl { ExternallyControllingObject = first });
            hero.Brain.SendMsg(new Brain.Messages.PauseControl { ExternallyControllingObject = second });
            EngineLoop.RunFrames(3);
            Assert.Equal(0f, hero.WantsTo.MoveThrottle);
            Assert.Same(first, hero.Brain.ExternallyControllingObject);

            hero.Brain.SendMsg(new Brain.Messages.ResumeControl { ExternallyControllingObject = first });
            EngineLoop.RunFrames(3);
            Assert.Same(second, hero.Brain.ExternallyControllingObject);
            Assert.Equal(0f, hero.WantsTo.MoveThrottle);

            hero.Brain.SendMsg(new Brain.Messages.ResumeControl { ExternallyControllingObject = second });
            EngineLoop.RunFrames(3);
            Assert.False(hero.Brain.IsInExternalControl);
            Assert.Equal(1f, hero.WantsTo.MoveThrottle);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A hero without a pit-fall animation shrinks away in a pit, then comes back at its reset place at its
        /// full size.
        /// </summary>
        [Fact]
        public void HeroFallenIntoAPitComesBackAtFullSize()
        {
            Hero hero = Arena.Level(Arena.Hero()).LastSpawnedHero;
            hero.SendMsg(new Fighter.Messages.FellIntoPit());
            EngineLoop.RunFrames(5);
            Assert.Contains("PitFall", Arena.State(hero));
            Assert.True(hero.transform.localScale.x < 1f);

            RunUntil(() => !Arena.State(hero).Contains("PitFall"), 120);
            EngineLoop.RunFrames(5);
            Assert.Equal(Vector3.one, hero.transform.localScale);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A hero touching a quicksand pit is trapped once it reaches the centre: the pit's damage takes its
        /// health and the hero sinks into it.
        /// </summary>
        [Fact]
        public void HeroReachingTheCentreOfAQuicksandPitIsHurtAndTrapped()
        {
            Hero hero = Arena.Level(Arena.Hero()).LastSpawnedHero;
            DesertQuicksandPit pitPrefab = Objects.Prefab("Quicksand", go =>
            {
                go.AddComponent<Node>();
                Trigger.CreateComponent(Objects.Add<CircleCollider2D>(go, "Sand").gameObject);
                go.AddComponent<DesertQuicksandPit>().Set("pitDamageInfo", Arena.Damage(3f)).Set("lifetimeOverride", 60f);
            }).GetComponent<DesertQuicksandPit>();
            DesertQuicksandPit pit = WorldObject.Spawn2D(pitPrefab, hero.Root.TopDownPosition);
            EngineLoop.RunFrames(2);

            Collider2D body = hero.transform.Find("Collision").GetComponent<Collider2D>();
            typeof(Trigger).GetMethod("OnTriggerStay2D", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pit.GetComponentInChildren<Trigger>(), new object[] { body });
            Assert.Equal(7, hero.HealthUser.Health.CurrentHealth);
            Assert.Contains("QuicksandPit", Arena.State(hero));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
