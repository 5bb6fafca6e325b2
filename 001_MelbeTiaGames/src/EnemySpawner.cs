/*
 * Spawns one enemy Character at this object's Node position, picking at random from character
 * entries tagged with difficulty flags. During Initialize, the older per-difficulty pools are
 * merged into the newer characters list. The old pick method still fixes ChosenDifficulty on the
 * first Spawn, and later spawns reuse that choice. SetEnemiesActive controls the lifecycle: it
 * spawns lazily on activation and destroys the enemy on deactivation, and spawnCount decides when
 * a new spawn is allowed. The spawner's own loot settings are copied onto each spawned enemy.
 */
using MelbeTiaGames.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Node))]
public class EnemySpawner : RBMonoBehaviour
{
    [SerializeField]
    [Tooltip("")]
    [Header("Old system")]
    PickMethod pickMethod;

    /// <summary>
    /// Used only in the SpecificDifficulty case, then mapped to the flag enum by
    /// ConvertOldDifficultyToNew.
    /// </summary>
    [SerializeField]
    [ConditionalShow("pickMethod", true, (Int32)PickMethod.SpecificDifficulty) ]
    [Tooltip("")]
    Difficulty difficultyToUse;

    /// <summary>
    /// Old pools, indexed by Difficulty. Initialize copies their contents into characters, and
    /// their Count also caps the RandomDifficulty pick.
    /// </summary>
    [SerializeField]
    [EnumKey(typeof(Difficulty))]
    [Tooltip("")]
    EnumKeyedListCharacterPool spawnPools;

    /// <summary>
    /// Each entry pairs a Character with a set of difficulty flags; Spawn draws from the entries
    /// that match ChosenDifficulty.
    /// </summary>
    [SerializeField]
    [Tooltip("")]
    [Header("New system")]
    List<CharacterAtDifficulty> characters;

    Character spawnedEnemy;
    
    /// <summary>
    /// Raised by every successful Spawn and lowered when SetEnemiesActive(false) destroys the
    /// enemy; activation spawns only while it is 0.
    /// </summary>
    int spawnCount;

    public bool IsDepleted
    {
        // Unity's null check also treats a destroyed enemy as null, so an enemy removed from the
        // scene counts as depleted.
        get { return spawnedEnemy == null || spawnedEnemy.GetComponent<HealthUser>().Health.IsDead; }
    }

    /// <summary>
    /// Reset to None in Initialize; Spawn picks a value only while it is None, so later spawns keep
    /// the first choice.
    /// </summary>
    public Difficulties ChosenDifficulty { get; private set; }

    Node Root
    {
        get { return this.GetExpectedComponent<Node>(); }
    }

    int MaxDifficulty
    {
        get{ 
            // Enum.GetValues returns the values sorted by value, so the last entry is Hard and
            // this returns 2.
            var difficulties = Enum.GetValues(typeof(Difficulty));
            return (Int32)difficulties.GetValue(difficulties.Length - 1);
        }
    }

    public Character Spawn()
    {
        // Clear out existing spawn
        if (spawnedEnemy != null)
        {
            // This only drops the reference: an earlier enemy object stays in the scene, and
            // spawnCount is not lowered.
            spawnedEnemy = null;
        }
        
        spawnPools.IsNullOrEmpty();

        if(ChosenDifficulty == Difficulties.None)
        {
            ChosenDifficulty = this.GetDifficultyFromPickMethod(pickMethod);
        }

        // Pick character
        List<Character> spawnables = GetCharactersForDifficulty(ChosenDifficulty);

        // When nothing matches, no enemy is spawned and the method returns null, because
        // spawnedEnemy was cleared above.
        if (spawnables.Count > 0)
        {
            Character chosenCharacter = spawnables.GetRandomElement();
            Node node = this.GetExpectedComponent<Node>();
            spawnedEnemy = WorldObject.Spawn2D<Character>(chosenCharacter, node.TopDownPosition, -90);
            spawnCount++;

            // The spawner's own LootDropper acts as the template. Its Loot and Reward are copied
            // onto the new enemy's dropper only when both droppers exist.
            LootDropper newLoot = spawnedEnemy.GetComponent<LootDropper>();
            if (newLoot != null)
            {
                LootDropper lootDropper = GetComponent<LootDropper>();
                if(lootDropper != null)
                {
                    newLoot.Loot = lootDropper.Loot;
                    newLoot.Reward = lootDropper.Reward;
                }
            }
        }

        return spawnedEnemy;
    }

    public void SetEnemiesActive(bool active)
    {
        if (active)
        {        
            // We don't spawn active enemies until they're needed
            if (spawnedEnemy == null)
            {
                // Use zero since we increment spawn count after instantiation
                if (spawnCount == 0)
                {
                    // Spawn raises spawnCount, so an enemy destroyed elsewhere leaves the count at
                    // 1 and no replacement is spawned here. Only a deactivation lowers it again.
                    Spawn();
                }
            }
            else
            {
                spawnedEnemy.gameObject.SetActive(true);
            }
        }
        else
        {
            // Clean up enemies on deactivation
            if (spawnedEnemy != null)
            {
                spawnCount--;
                Destroy(spawnedEnemy.gameObject);
                spawnedEnemy = null;
            }
        }
    }
    #region New (Characters with difficulties)

    public void AddCharacterToPool(CharacterAtDifficulty characterAtDifficulty)
    {
        this.characters.Add(characterAtDifficulty);
    }

    public List<Character> GetCharactersForDifficulty(Difficulties difficulty)
    {
        // Returns a new list on every call, empty when characters is null or nothing matches, so
        // callers can check Count instead of null.
        List<Character> result = new List<Character>();

        if (characters != null)
        {
            var characterAtDifficulty = characters.Where(c => c.Difficulties.IsSet(difficulty));
            if (characterAtDifficulty != null && characterAtDifficulty.Count() > 0)
            {
                result = characterAtDifficulty.Select(c => c.Character).ToList();
            }
        }

        return result;
    }
    #endregion

    protected override void Initialize()
    {
        base.Initialize();

        // Cleared so the first Spawn picks a difficulty; the old pools are then merged into
        // characters.
        ChosenDifficulty = Difficulties.None;

        this.ConvertOldPoolsToNewPools();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // Disable Sprite Renderer
        this.GetComponent<SpriteRenderer>().enabled = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    /// <summary>
    /// Gets the difficulty from pick method.
    /// </summary>
    /// <returns>The difficulty from pick method.</returns>
    /// <param name="pickMethod">Pick method.</param>
    Difficulties GetDifficultyFromPickMethod(PickMethod pickMethod)
    {
        // Stays 0, which maps to Easy, for any pick method not matched below.
        int oldDifficulty = 0;
        switch (pickMethod)
        {
            case PickMethod.RoomDifficulty:
                oldDifficulty = this.CalculateOldDifficultyOfRoom();
                break;
            case PickMethod.RandomDifficulty:
                // When no old pools exist, the count falls back to MaxDifficulty + 1 so that the
                // Min below has no effect.
                int poolCount = (this.spawnPools != null && this.spawnPools.Count > 0) ? this.spawnPools.Count : this.MaxDifficulty + 1;
                // Range's int upper bound is exclusive, so this yields 0 to MaxDifficulty
                // inclusive, capped at the last pool index. For example, with one pool the result
                // is 0.
                oldDifficulty = Mathf.Min(UnityEngine.Random.Range(0, this.MaxDifficulty + 1), poolCount - 1);
                break;
            case PickMethod.SpecificDifficulty:
                oldDifficulty = (int)this.difficultyToUse;
                break;
        }

        return this.ConvertOldDifficultyToNew((Difficulty)oldDifficulty);
    }

    int CalculateOldDifficultyOfRoom()
    {
        // The spawner's room is measured against a departure room. That is the first LandingZone
        // room, else the first EnterFromTutorial room, else the level's starting room, else the
        // world origin.
        Room r = LevelManager.Instance.Zone.GetRoomContainingPoint(this.Root.TopDownPosition);

        Room landingRoom = LevelManager.Instance.Zone.AllRooms.Find(delegate(Room room)
            {
                return room.SourceInfo.PrimaryCategory == RoomInfo.Category.LandingZone;
            });

        if (landingRoom == null)
        {
            landingRoom = LevelManager.Instance.Zone.AllRooms.Find(delegate(Room room)
                {
                    return room.SourceInfo.PrimaryCategory == RoomInfo.Category.EnterFromTutorial;
                });

            if (landingRoom == null)
            {
                landingRoom = LevelManager.Instance.StartingRoom;
            }
        }

        Vector3 departurePoint = landingRoom != null ? landingRoom.transform.position : Vector3.zero;

        Vector3 offsetFromDeparturePoint = r.transform.position - departurePoint;
        // Each axis offset is converted to a count of rooms and the two are summed, giving a
        // grid-style distance rather than a straight-line one.
        float roomsAwayX = Mathf.Abs(offsetFromDeparturePoint.x) / (Room.StandardSize.x * Consts.TileSize.x);
        float roomsAwayY = Mathf.Abs(offsetFromDeparturePoint.y) / (Room.StandardSize.y * Consts.TileSize.y);

        float roomsAwayFromStart = roomsAwayX + roomsAwayY;

        // InverseLerp clamps to 0..1, so 1 room or closer gives 0 and 7 or more gives
        // MaxDifficulty. For example, 4 rooms gives (4 - 1) / 6 = 0.5, times 2, which is 1.
        int difficulty = Mathf.RoundToInt(Mathf.InverseLerp(1, 7, roomsAwayFromStart) * this.MaxDifficulty);

        if(roomsAwayFromStart > 1.0f)
        {
            // With MaxDifficulty at 2, 0.33 * 2 rounds to 1. Because the int Range excludes its
            // top, the variation is -1 or 0, so it can only lower the difficulty.
            int variation = UnityEngine.Random.Range(-Mathf.RoundToInt(0.33f * this.MaxDifficulty), 1);
            bool applyVariation = RandomUtilities.RandomChance(100);
            if(applyVariation)
            {
                // The clamp keeps the result between 0 and Max.
                difficulty = Mathf.Clamp( difficulty + variation, 0, this.MaxDifficulty);
            }
        }

        return difficulty;
    }

    /// <summary>
    /// Converts the old pools to new pools. Checks if a difficulty already
    /// exists for that specific character so no duplicates occur.
    /// </summary>
    void ConvertOldPoolsToNewPools()
    {
        var difficulties = System.Enum.GetValues(typeof(Difficulty));
        // Only difficulties that have a pool at their index are read. For example, two pools
        // convert Easy and Medium and skip Hard.
        foreach(Difficulty difficulty in difficulties)
        {
            
            if(this.spawnPools != null && this.spawnPools.Count > (int)difficulty)
            {
                CharacterPool pool = this.spawnPools[difficulty];
                Difficulties newDifficulty = this.ConvertOldDifficultyToNew(difficulty);

                foreach (Character oldCharacter in pool.Characters)
                {
                    // The duplicate check needs the exact same flag value, so a character already
                    // listed as Easy | Medium still gets a separate Easy entry.
                    bool alreadyHasCharacter = (characters.Find(delegate (CharacterAtDifficulty e)
                                {
                            return e.Character == oldCharacter && e.Difficulties == newDifficulty;
                        })) != null;
                    if (!alreadyHasCharacter)
                    {
                        this.AddCharacterToPool(new CharacterAtDifficulty() { Character = oldCharacter, Difficulties = newDifficulty });
                    }
                }
            }
        }
    }

    Difficulties ConvertOldDifficultyToNew(Difficulty oldDifficulty)
    {
        Difficulties newDifficulty = Difficulties.None;
        // Maps the old indices 0, 1 and 2 to the single flags 1, 2 and 4; any other value gives
        // None.
        if(oldDifficulty == Difficulty.Easy)
        {
            newDifficulty = Difficulties.Easy;
        }else if(oldDifficulty == Difficulty.Medium)
        {
            newDifficulty = Difficulties.Medium;
        }else if(oldDifficulty == Difficulty.Hard)
        {
            newDifficulty = Difficulties.Hard;
        }

        return newDifficulty;
    }

    // Kept for back-compatibility with the old pools
    [Flags]
    private enum Difficulty
    {
        Easy = 0,
        Medium = 1,
        Hard = 2,
    }

    // Kept for back-compatibility with the old pools
    private enum PickMethod
    {
        RoomDifficulty = 0,
        RandomDifficulty = 1,
        SpecificDifficulty = 2
    }

    [Serializable]
    public class EnumKeyedListCharacterPool : EnumKeyedList<CharacterPool>
    {

    }

    [Serializable]
    public class CharacterPool
    {
        [SerializeField, BackingFieldTooltip]
        private List<Character> characterPool;

        public List<Character> Characters
        {
            get { return this.characterPool; }
        }
    }

    /// <summary>
    /// Difficulty set of enemies.
    /// </summary>
    public enum Difficulties
    {
        /// <summary>
        /// Bit flags, so one CharacterAtDifficulty can list a character under several difficulties.
        /// </summary>
        None = 0,
        Easy = 1 << 0,
        Medium = 1 << 1,
        Hard = 1 << 2
    };

    [Serializable]
    public class CharacterAtDifficulty
    {
        [SerializeField]
        [BackingFieldTooltip]
        [EnumFlags]
        private Difficulties difficulties;
        public Difficulties Difficulties
        {
            get { return difficulties; }
            set { difficulties = value; }
        }

        [SerializeField]
        [BackingFieldTooltip]
        private Character character;
        public Character Character
        {
            get { return character; }
            set { character = value; }
        }
    }
}
