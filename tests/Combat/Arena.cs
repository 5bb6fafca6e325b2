using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Host;
using UnityEngine;

namespace MelbeTiaGames.Tests.Combat
{
    /// <summary>
    /// What the combat tests stand on, built as scene and prefab files would hold it: the
    /// application-wide managers the fighters call, fighter prefabs and their data assets.
    /// </summary>
    internal static class Arena
    {
        /// <summary>
        /// The managers combat calls: ApplicationManager (buff templates), SurfaceManager, TimeManager, SoundManager.
        /// </summary>
        public static void Singletons()
        {
            new GameObject("ApplicationManager").AddComponent<ApplicationManager>();
            SurfaceManager surfaces = new GameObject("SurfaceManager").AddComponent<SurfaceManager>();
            foreach (SurfaceID id in Enum.GetValues(typeof(SurfaceID)))
            {
                surfaces.Get<EnumKeyedList<SurfaceManager.SurfaceData>>("surfaceData")[id] = new SurfaceManager.SurfaceData();
            }

            new GameObject("TimeManager").AddComponent<TimeManager>();
            GameObject sound = new GameObject("SoundManager");
            new GameObject("AudioListener", typeof(AudioListener)).transform.SetParent(sound.transform);
            sound.AddComponent<SoundManager>();
        }

        /// <summary>
        /// A data asset named <paramref name="name"/>.
        /// </summary>
        public static T Asset<T>(string name)
            where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// A health config of <paramref name="maxHealth"/> points.
        /// </summary>
        public static HealthConfig Health(int maxHealth, string id = "Enemy")
        {
            HealthConfig config = Arena.Asset<HealthConfig>(id + "Health");
            config.MaxHealth = maxHealth;
            config.HealthUserID = id;
            return config;
        }

        /// <summary>
        /// Damage of <paramref name="amount"/> asking for <paramref name="reaction"/>.
        /// </summary>
        public static DamageInfo Damage(float amount, DamageInfo.HitReaction reaction = DamageInfo.HitReaction.None, float force = 0f)
        {
            DamageInfo info = Arena.Asset<DamageInfo>("Damage" + amount);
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
            return EngineLoop.CreatePrefab(name, go => go.AddComponent<Node>()).AddComponent<FX>();
        }

        /// <summary>
        /// An anim template playing each of <paramref name="anims"/> (id, seconds, looping) on a state of the same name.
        /// </summary>
        public static AnimTemplate Anims(params (Enum Id, float Length, bool Loop)[] anims)
        {
            AnimTemplate template = Arena.Asset<AnimTemplate>("Anims");
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            foreach ((Enum id, float length, bool loop) in anims)
            {
                if (!template.HasSetOfType(id.GetType()))
                {
                    template.AddAnimationSet(id.GetType());
                }

                Anim anim = Arena.Asset<Anim>(id.ToString()).Set("animatorState", id.ToString()).Set("isLooping", loop);
                template.AssignAnimToBestLabel(anim);
                controller.AddState(id.ToString(), length, loop);
            }

            return template.Set("generatedController", controller);
        }

        /// <summary>
        /// The prefab of a character <typeparamref name="T"/> on <paramref name="team"/>: a root Node, a body collider
        /// (child "Collision"), a BipedController2D, an Animator, then <paramref name="setUp"/> sets its fields.
        /// </summary>
        public static T Prefab<T>(string name, Team team, Action<T> setUp = null)
            where T : Character
        {
            T character = null;
            EngineLoop.CreatePrefab(
                name,
                go =>
                {
                    go.AddComponent<Node>();
                    go.AddComponent<TeamUser>().Team = team;
                    GameObject body = new GameObject("Collision", typeof(CircleCollider2D));
                    body.transform.SetParent(go.transform, false);
                    go.AddComponent<Animator>();
                    object config = default(BaseController2D.Configuration);
                    config.Set("updateEveryFrame", true).Set("gravityScale", 1f).Set("mass", 1f).Set("clampHeight", 0.5f).Set("isPushable", true);
                    BipedController2D controller = go.AddComponent<BipedController2D>().Set("physicsTransform", body.transform).Set("configBase2d", config);
                    controller.ConfigBiped2d.Set("moveSpeed", 60f).Set("maximumMoveSpeed", 120f).Set("moveAcceleration", 600f).Set("faceRotationDamping", 0.1f);
                    character = go.AddComponent<T>();
                    setUp?.Invoke(character);
                });
            return character;
        }

        /// <summary>
        /// A brain prefab of type <typeparamref name="T"/>.
        /// </summary>
        public static T Brain<T>(string name, Action<T> setUp = null)
            where T : Brain
        {
            T brain = EngineLoop.CreatePrefab(name, null).AddComponent<T>();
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
