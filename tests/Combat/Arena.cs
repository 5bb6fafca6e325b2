using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelbeTiaGames.Host;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools.SaveGame;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace MelbeTiaGames.Tests.Combat
{
    /// <summary>
    /// What the combat tests stand on, built as scene and prefab files would hold it: the
    /// application-wide managers the fighters call, fighter prefabs and their data assets.
    /// </summary>
    internal static class Arena
    {
        /// <summary>
        /// Loads the "Singletons" scene, for the tests that need no level.
        /// </summary>
        public static void Singletons()
        {
            Objects.RegisterScene("Singletons", StartScenes.BuildSingletons);
            SceneManager.LoadScene("Singletons");
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// A health config of <paramref name="maxHealth"/> points.
        /// </summary>
        public static HealthConfig Health(int maxHealth, string id = "Enemy")
        {
            HealthConfig config = Objects.Asset<HealthConfig>(id + "Health");
            config.MaxHealth = maxHealth;
            config.HealthUserID = id;
            return config;
        }

        /// <summary>
        /// Damage of <paramref name="amount"/> asking for <paramref name="reaction"/>.
        /// </summary>
        public static DamageInfo Damage(float amount, DamageInfo.HitReaction reaction = DamageInfo.HitReaction.None, float force = 0f)
        {
            DamageInfo info = Objects.Asset<DamageInfo>("Damage" + amount);
            info.Amount = amount;
            info.Reaction = reaction;
            info.DefaultForce = force;
            info.Method = DamageInfo.DamageMethod.Melee;
            return info;
        }

        /// <summary>
        /// An FX prefab that plays nothing and dies at once.
        /// </summary>
        public static FX Fx(string name)
        {
            return Objects.Prefab(name, go => go.AddComponent<Node>()).AddComponent<FX>();
        }

        /// <summary>
        /// An anim template playing each of <paramref name="anims"/> (id, seconds, looping) on a state of the same name.
        /// </summary>
        public static AnimTemplate Anims(params (Enum Id, float Length, bool Loop)[] anims)
        {
            AnimTemplate template = Objects.Asset<AnimTemplate>("Anims");
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            foreach ((Enum id, float length, bool loop) in anims)
            {
                if (!template.HasSetOfType(id.GetType()))
                {
                    template.AddAnimationSet(id.GetType());
                }

                Anim anim = Objects.Asset<Anim>(id.ToString()).Set("animatorState", id.ToString()).Set("isLooping", loop);
                template.AssignAnimToBestLabel(anim);
                controller.AddState(id.ToString(), length, loop);
            }

            return template.Set("generatedController", controller);
        }

        /// <summary>
        /// The prefab of a character <typeparamref name="T"/> on <paramref name="team"/>: a root Node with a child
        /// Root node, sprites with their Animator, a BipedController2D moving a body collider (child "Collision"),
        /// then <paramref name="setUp"/> sets its fields.
        /// </summary>
        public static T Prefab<T>(string name, Team team, Action<T> setUp = null)
            where T : Character
        {
            T character = null;
            Objects.Prefab(
                name,
                go =>
                {
                    go.AddComponent<Node>();
                    Arena.Node(go, NodeID.Root);
                    go.AddComponent<TeamUser>().Team = team;
                    GameObject sprites = new GameObject("Sprites", typeof(SpriteRenderer), typeof(Animator));
                    sprites.transform.SetParent(go.transform, false);
                    Arena.Controller<BipedController2D>(go).ConfigBiped2d.Set("moveSpeed", 60f).Set("maximumMoveSpeed", 120f).Set("moveAcceleration", 600f).Set("faceRotationDamping", 0.1f);
                    character = go.AddComponent<T>().Filled();
                    setUp?.Invoke(character);
                });
            return character;
        }

        /// <summary>
        /// Adds the controller <typeparamref name="T"/> to <paramref name="go"/>, moving a body collider (child
        /// "Collision") every frame, with gravity and a mass of 1.
        /// </summary>
        public static T Controller<T>(GameObject go)
            where T : BaseController2D
        {
            GameObject body = new GameObject("Collision", typeof(CircleCollider2D));
            body.transform.SetParent(go.transform, false);
            object config = default(BaseController2D.Configuration);
            config.Set("updateEveryFrame", true).Set("gravityScale", 1f).Set("mass", 1f).Set("clampHeight", 0.5f).Set("isPushable", true);
            return go.AddComponent<T>().Filled().Set("physicsTransform", body.transform).Set("configBase2d", config);
        }

        /// <summary>
        /// A child node <paramref name="id"/> of <paramref name="parent"/>.
        /// </summary>
        public static Node Node(GameObject parent, NodeID id)
        {
            GameObject child = new GameObject(id.ToString());
            child.transform.SetParent(parent.transform, false);
            return child.AddComponent<Node>().Set("nodeID", id);
        }

        /// <summary>
        /// A projectile prefab of <paramref name="damage"/>, flying at 120 units a second, showing a spark on its hit.
        /// </summary>
        public static T Projectile<T>(string name, float damage)
            where T : Projectile
        {
            T projectile = null;
            Objects.Prefab(name, go =>
            {
                go.AddComponent<Node>();
                Arena.Controller<ProjectileController2D>(go);
                projectile = go.AddComponent<T>().Filled();
                projectile.Set("damage", Arena.Damage(damage)).Set("maxNumHits", 1)
                    .Set("initialControllerConfig", new ProjectileController2D.Configuration { SpeedXY = 120f });
                projectile.ProjectileFX.Hit = Arena.Fx("Spark");
            });
            return projectile;
        }

        /// <summary>
        /// Pea shooters costing <paramref name="energyCost"/>, firing peas of 2 damage at 120 units a second.
        /// </summary>
        public static GunData PeaShooters(int energyCost)
        {
            PeaShooterProjectile pea = Arena.Projectile<PeaShooterProjectile>("Pea", 2f);
            GunData data = Objects.Asset<GunData>("PeaShooters").Set("energyCost", new EnergyCost(energyCost)).Set("isEquippable", true);
            Objects.Prefab("PeaShooters", go =>
            {
                go.AddComponent<Node>();
                GameObject sprite = new GameObject("Sprite", typeof(SpriteRenderer));
                sprite.transform.SetParent(go.transform, false);
                data.Set("prefab", go.AddComponent<PeaShooters>()
                    .Set("data", data).Set("projectile", pea).Set("rotatingSprite", sprite.AddComponent<RotatingSprite>())
                    .Set("fullChargeTime", 0.5f).Set("minSpeedScale", 1f).Set("maxSpeedScale", 1f));
            });
            return data;
        }

        /// <summary>
        /// Presses the button of the hero's first item slot for a frame, the stick pointing down.
        /// </summary>
        public static void Fire(Joystick pad)
        {
            Rewired.Player input = ReInput.players.GetPlayer(0);
            input.SetAxis(RewiredConsts.Action.FighterMoveY, -1f);
            input.SetButton(RewiredConsts.Action.EquipSlotA, true, pad);
            EngineLoop.RunFrame();
            input.SetAxis(RewiredConsts.Action.FighterMoveY, 0f);
            input.SetButton(RewiredConsts.Action.EquipSlotA, false);
            EngineLoop.RunFrames(5);
        }

        /// <summary>
        /// A grunt prefab of <paramref name="health"/> points on <paramref name="team"/>, driven by BrainAIFighter.
        /// </summary>
        public static Grunt Grunt(string name, Team team, int health, Action<Grunt> setUp = null)
        {
            BrainAIFighter brain = Arena.Brain<BrainAIFighter>(name + "Brain");
            return Arena.Prefab<Grunt>(name, team, grunt =>
            {
                grunt.Set("healthConfig", Arena.Health(health, name))
                    .Set("aiBrain", brain)
                    .Set("isAIControlled", true)
                    .Set("landingFXPrefab", Arena.Fx("Dust"));
                setUp?.Invoke(grunt);
            });
        }

        /// <summary>
        /// Gives <paramref name="fighter"/> the melee attack Melee1, dealing <paramref name="damage"/>: a 0.5 s
        /// swing whose attack collision (at node Attack0) is out for its first 0.2 s; the AI uses it within
        /// <paramref name="range"/>, once a second.
        /// </summary>
        public static void Sword(Fighter fighter, DamageInfo damage, float range)
        {
            Enum swing = Arena.Id(typeof(Fighter), "AttackAnimIDBasic", "Attack");
            GameObject collision = Objects.Prefab("SwordCollision", go => go.AddComponent<CircleCollider2D>());
            collision.AddComponent<AttackCollision>();
            AttackWindow[] windows = new AttackWindow[Enum.GetValues(typeof(Attack.WindowAction)).Length];
            for (int i = 0; i < windows.Length; i++)
            {
                bool open = i == (int)Attack.WindowAction.EnableAttackCollision;
                windows[i] = ((AttackWindow)Activator.CreateInstance(typeof(AttackWindow), true)).Set("startTime", open ? 0f : -1f).Set("endTime", open ? 0.2f : -1f);
            }

            Arena.Node(fighter.gameObject, NodeID.Attack0);
            fighter.Set("currentAnimTemplate", Arena.Anims((swing, 0.5f, false)));
            fighter.Get<Attack.EnumKeyedListAttack>("attacks")[Fighter.AttackType.Melee1] = Objects.Asset<Attack>("Sword")
                .Set("animationEnum", (EnumerationEntry)swing)
                .Set("attackCollisionPrefab", collision)
                .Set("attackCollisionNodeID", NodeID.Attack0)
                .Set("damageInfo", damage)
                .Set("attackEventWindows", windows)
                .Set("aiAttackInfo", new Attack.AIConfig().Set("maxRange", range).Set("coolDown", 1f));
        }

        /// <summary>
        /// A brain prefab of type <typeparamref name="T"/>.
        /// </summary>
        public static T Brain<T>(string name, Action<T> setUp = null)
            where T : Brain
        {
            T brain = Objects.Prefab(name, go => { }).AddComponent<T>();
            setUp?.Invoke(brain);
            return brain;
        }

        /// <summary>
        /// Places a live copy of <paramref name="prefab"/> at <paramref name="position"/> (game space).
        /// </summary>
        public static T Spawn<T>(T prefab, float x = 0f, float y = 0f)
            where T : WorldObject
        {
            return WorldObject.Spawn2D(prefab, new TopDown2DVector(new Vector2(x, y), 0f));
        }

        /// <summary>
        /// The physics contact of <paramref name="attack"/>'s trigger with <paramref name="victim"/>'s body: the
        /// stand-in's physics finds no contacts, so the engine's trigger message is sent here.
        /// </summary>
        public static void Touch(AttackCollision attack, WorldObject victim)
        {
            Collider2D body = victim.transform.Find("Collision").GetComponent<Collider2D>();
            typeof(AttackCollision).GetMethod("OnTriggerEnter2D", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(attack, new object[] { body });
        }

        /// <summary>
        /// The arena: a game level whose zone holds one room (480 x 270 at the origin; <paramref name="zoneBuff"/> its
        /// environment buff; <paramref name="furnish"/> adds to it) and whose spawn point is its centre, built as its
        /// scene file would hold it; the "Singletons" scene joins it. Frames run until the level is running: the
        /// hero (and the companion when given) spawned for the primary player.
        /// </summary>
        public static GameLevelManager Level(Hero hero, Companion companion = null, Action<Room> furnish = null, BuffTemplate zoneBuff = null)
        {
            Objects.RegisterScene("Singletons", StartScenes.BuildSingletons);
            GameLevelManager manager = null;
            Objects.RegisterScene(
                "Arena",
                () =>
                {
                    GameObject levelObject = new GameObject("LevelManager");
                    Zone zone = levelObject.AddComponent<Zone>();
                    Room room = new GameObject("Room").AddComponent<Room>();
                    zone.SetUpInEditor(new[] { room }, new List<CompiledHeightMarkupMap> { new CompiledHeightMarkupMap(Room.StandardSize) }, WeatherID.None, zoneBuff);
                    furnish?.Invoke(room);
                    GameObject spawn = new GameObject("Spawn", typeof(Node));
                    spawn.transform.position = new Vector3(240f, 135f, 0f);
                    manager = levelObject.AddComponent<EnemyArenaLevelManager>()
                        .Set("heroPrefab", hero)
                        .Set("companionPrefab", companion)
                        .Set("alwaysSpawnCompanion", companion != null)
                        .Set("zone", zone)
                        .Set("spawnPoint", spawn.GetComponent<Node>());
                });
            SceneManager.LoadScene("Arena");
            for (int frame = 0; frame < 60 && (manager == null || !manager.HasStartedRunning); frame++)
            {
                EngineLoop.RunFrame();
            }

            Assert.Empty(EngineLoop.Exceptions);
            Assert.True(manager.HasStartedRunning);
            return manager;
        }

        /// <summary>
        /// The hero prefab, driven by BrainHumanHero: 10 health, 10 energy, an inventory, no art.
        /// </summary>
        public static Hero Hero(Action<Hero> setUp = null)
        {
            BrainHumanHero brain = Arena.Brain<BrainHumanHero>("HeroBrain");
            return Arena.Prefab<Hero>("Hero", Team.Player, hero =>
            {
                GameObject go = hero.gameObject;
                go.AddComponent<EnergyUser>().Set("energy", new Energy(10));
                go.AddComponent<InventoryUser>();
                go.AddComponent<InteractableUser>();
                Arena.Node(go, NodeID.Attach0);
                LightMapLight light = Arena.Light();
                hero.Set("healthConfig", Arena.Health(10, "Hero"))
                    .Set("humanBrain", brain)
                    .Set("lightPrefabDefault", light)
                    .Set("lightPrefabSparkLight", light)
                    .Set("peaShooterReticleFX", go.AddComponent<Reticle>())
                    .Set("plasmaGunReticleFX", go.AddComponent<Reticle>())
                    .Set("lightningGunReticleFX", go.AddComponent<Reticle>())
                    .Set("threeRCBlimpHitAchievement", Objects.Asset<UserAchievement>("ThreeRCBlimpHit"))
                    .Set("accumulateFallDistAchievement", Objects.Asset<UserAchievement>("AccumulateFallDist"));
                setUp?.Invoke(hero);
            });
        }

        /// <summary>
        /// The companion prefab: BrainAICompanion follows the hero, BrainHumanCompanion obeys a second player.
        /// </summary>
        public static Companion Companion()
        {
            BrainAICompanion ai = Arena.Brain<BrainAICompanion>("CompanionAI", brain => brain.Set("distanceFromHero", 20f).Set("angleFromHero", 135f));
            BrainHumanCompanion human = Arena.Brain<BrainHumanCompanion>("CompanionHuman");
            return Arena.Prefab<Companion>("Companion", Team.Player, companion =>
            {
                companion.gameObject.AddComponent<Talker>();
                foreach (string sound in new[] { "flySFX", "takeControlSFX", "releaseControlSFX", "hornChatterSFX", "impulseHornSFX" })
                {
                    companion.Set(sound, Objects.Asset<SoundEffect>(sound));
                }

                companion.Set("lightPrefabDefault", Arena.Light())
                    .Set("aiBrain", ai)
                    .Set("humanBrain", human)
                    .Set("isAIControlled", true);
            });
        }

        private static LightMapLight Light()
        {
            return Objects.Prefab("Light", go => go.AddComponent<SpriteRenderer>()).AddComponent<LightMapLight>();
        }

        /// <summary>
        /// A value of the non-public enum <paramref name="enumName"/> nested in <paramref name="owner"/>.
        /// </summary>
        public static Enum Id(Type owner, string enumName, string value)
        {
            return (Enum)Enum.Parse(owner.GetNestedType(enumName, BindingFlags.NonPublic | BindingFlags.Public), value);
        }

        /// <summary>
        /// The state <paramref name="user"/>'s state machine is in.
        /// </summary>
        public static string State(IStateMachineUser user)
        {
            return user.StateMachineInstance.CurrentStateName;
        }
    }

    /// <summary>
    /// Base of the combat tests: no player and no "Singletons" scene loaded, before and after each test.
    /// </summary>
    public abstract class ArenaTest : EngineTest
    {
        protected ArenaTest()
        {
            ArenaTest.Forget();
        }

        public override void Dispose()
        {
            ArenaTest.Forget();
            base.Dispose();
        }

        private static void Forget()
        {
            for (int i = 0; i < 2; i++)
            {
                Player.FromIndex(i)?.Destroy();
            }

            LevelManager.IsSingletonSceneLoaded = false;
        }
    }

    /// <summary>
    /// A gun reticle without art.
    /// </summary>
    internal sealed class Reticle : ReticleFX
    {
        public override void Show()
        {
        }

        public override void SetChargePercentage(float chargePercent)
        {
        }

        public override void Hide()
        {
        }

        public override void HideInstantly()
        {
        }
    }

    /// <summary>
    /// A listener keeping what it hears.
    /// </summary>
    internal sealed class Heard : IMessageReceiver
    {
        public List<object> Messages { get; } = new List<object>();

        public void SendMsg<T>(T msg)
            where T : struct
        {
            this.Messages.Add(msg);
        }

        public List<T> Of<T>()
        {
            return this.Messages.OfType<T>().ToList();
        }
    }
}
