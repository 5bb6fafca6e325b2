using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using MelbeTiaGames.Tools;

/// <summary>
/// Anim tempalte container. Basically, it holds enough references so that the
/// Controller knows how to access an animation if given some kind of
/// enum. 
/// </summary>
public class AnimTemplate : ScriptableObject
{
	[SerializeField]
	private List<AnimSet> animSets = new List<AnimSet>();

    [Tooltip("The Controller that represents this AnimationTemplate. It is automatically generated.")]
    [SerializeField]
    private RuntimeAnimatorController generatedController;

    /// <summary>
    /// Gets the generated Controller. If stale, you'll have to re-generate the controller.
    /// </summary>
    /// <value>The generated controller.</value>
    public RuntimeAnimatorController GeneratedController
    {
        get
        {
            return this.generatedController;
        }
    }

    /// <summary>
    /// Adds an <see cref="AnimSet"/> for the specified enum type. If there is already
    /// an <see cref="AnimSet"/> for the same exact enum type, throws an exception.
    /// </summary>
    /// <param name="typeKey">Type key of enum, e.g typeof(CharacterAnimLabel)</param>
    public void AddAnimationSet(Type typeKey)
    {
        if (this.HasSetOfType(typeKey))
        {
            throw new NotSupportedException(
            string.Format(
                "Trying to add an AnimationSet for a Type, {0}, that already exists in the Template.",
                typeKey.ToString()));
        }

        // Adding a set fixes its labels from the enum's current names; later enum edits need
        // ReSyncAnimSet.
        this.animSets.Add(new AnimSet(typeKey));
    }

    /// <summary>
    /// Determines whether this AnimTemplate has an AnimationSet of the specified enum <see cref="Type"/>.
    /// </summary>
    /// <returns><c>true</c> if this instance has set of type the specified typeKey; otherwise, <c>false</c>.</returns>
    /// <param name="typeKey">Type key.</param>
    public bool HasSetOfType(Type typeKey)
    {
        // Any set lookup failure is reported as ArgumentOutOfRangeException, so that exception
        // alone means "no set for this type".
        try
        {
            this.GetSetForType(typeKey);
            return true;
        }
        catch (ArgumentOutOfRangeException)
        {
            return false;
        }
    }

    /// <summary>
    /// Gets all non-null anim clips assigned to this template.
    /// </summary>
    /// <returns>The animation clips.</returns>
    public AnimationClip[] GetAllAnimationClips()
    {
        var clipList = new List<AnimationClip>();
        foreach (AnimSet set in this.animSets)
        {
            foreach (Anim clip in set.GetAllAnims())
            {
                // Each Anim may hold several clips, so the clip count can exceed the Anim count.
                clipList.AddRange(clip.GetAllAnimationClips());
            }
        }

        return clipList.ToArray();
    }

    /// <summary>
    /// Gets all non-null Anims assigned to this template. This is similar to <see cref="GetAllAnimationClips"/>
    /// except that it returns it's own <see cref="Anim"/> class, not Unity's <see cref="AnimationClip"/>
    /// class.
    /// </summary>
    /// <returns>The <see cref="Anim"/>s</returns>
    public Anim[] GetAllAnims()
    {
        var animList = new List<Anim>();
        foreach (AnimSet set in this.animSets)
        {
            animList.AddRange(set.GetAllAnims());
        }

        return animList.ToArray();
    }

    /// <summary>
    /// Gets the anim from an enum that speificies anim.
    /// </summary>
    /// <returns>The anim from enum.</returns>
    /// <param name="animEnum">Anim enum which holds the AnimSet type and anim specific to get.</param>
    public Anim GetAnimFromEnum(System.Enum animEnum)
    {
        // Converting to long is necessary because Enum.GetValues can be any underlying integral type
        // that may not match our incoming animEnum, which may be another type (since it's generic).
        long value = System.Convert.ToInt64(animEnum);
        int index = -1;

		// Loop through the values to get the index of that enum, since we're actually storing
		// the values as indexes, not their value. This means that they can be mixed/auto-incremented.
		Array enumValues = Enum.GetValues(animEnum.GetType());
        // Slots are stored by declaration position, not enum value. For enum { A = 5, B = 2 }, B
        // maps to slot 1.
        for (int i = 0; i < enumValues.Length; i++)
        {
            if (System.Convert.ToInt64(enumValues.GetValue(i)) == value)
            {
                index = i;
                break;
            }
        }

        // A value not declared in the enum, such as a cast integer, yields null instead of
        // throwing.
        if (index < 0)
        {
            return null;
        }

        try
        {
            AnimSet setForType = this.GetSetForType(animEnum.GetType());
            return setForType.GetAnimAtIndex(index);
        }
        catch (ArgumentOutOfRangeException e)
        {
            // The formatted message is built but neither logged nor thrown; the caller only sees
            // null.
            string.Format(
                "Could not find an AnimSet on the Template: {0} for specified enum: {1}.{2}. Make sure you added an AnimSet for the specfiied enum Type. Caught Exception: {3}",
                this.name,
                animEnum.GetType().ToString(),
                animEnum.ToString(),
                e);
            return null;
        }
        catch (IndexOutOfRangeException ex)
        {
            // Reached when the enum now has more members than the set recorded, meaning the set is
            // stale.
            string.Format(
                "Could not find an Anim on the Template: {0} for specified enum: {1}.{2}. This occurs when the AnimSet is found but the specific AnimID is not. Make sure the AnimTemplate has an up to date enum for the specified enum Type. Caught Exception: {3}",
                this.name,
                animEnum.GetType().ToString(),
                animEnum.ToString(),
                ex);
            return null;
        }
    }

    /// <summary>
    /// Determines whether the AnimationSet of the specified name is in sync with its
    /// enum definition.
    /// </summary>
    /// <returns><c>true</c> if is in sync; otherwise, <c>false</c>.</returns>
    /// <param name="animSetName">Anim set name.</param>
    public bool IsAnimSetInSync(string animSetName)
    {
        AnimSet set = this.GetSetForTypeName(animSetName);
        return set.IsInSync();
    }

    /// <summary>
    /// Determines whether the AnimationSet of the specified name has a valid type.
    /// </summary>
    /// <returns><c>true</c> if enum type is valid; otherwise, <c>false</c>.</returns>
    /// <param name="animSetName">Anim set name.</param>
    public bool IsAnimSetValid(string animSetName)
    {
        AnimSet set = this.GetSetForTypeName(animSetName);
        return set.IsTypeValid();
    }

    /// <summary>
    /// Forces a re-synchronization (e.g. after programming changes) so the AnimationSet
    /// matches its underlying enum definition.
    /// </summary>
    /// <param name="animSetName">Anim set name.</param>
    public void ReSyncAnimSet(string animSetName)
    {
        AnimSet set = this.GetSetForTypeName(animSetName);
        set.ReSync();
    }

    /// <summary>
    /// This is a hacky approach to assign an animation to the best label,
    /// but given how often this will be run (editor only, generally, after
    /// an AnimSet is already generated), it's not a big deal.
    /// If the exact label is found the animation in that label will be
    /// replaced with the input animation.
    /// </summary>
    /// <param name="anim">Label the anim to the generated AnimSets</param>
    public void AssignAnimToBestLabel(Anim anim)
    {
        foreach (AnimSet set in this.animSets)
        {
            // Sets and labels are scanned in order, so the first matching label in the earliest
            // set wins.
            for (int j = 0; j < set.Length; j++)
            {
                string label = set.GetLabelAtIndex(j);
                AnimationClipName name = new AnimationClipName(anim.name);
                // A clip matches on its full state name or on its name without the loop marker, so
                // looping and non-looping clips can share one label.
                if (label == name.AnimationStateName || label == name.StateNameWithoutLoop)
                {
                    set.SetAnimAtIndex(j, anim);
                    return;
                }
            }
        }

        // Throws when no label matches; the template is left unchanged.
        throw new System.Collections.Generic.KeyNotFoundException(
            string.Format("Trying to assign anim [{0}] to AnimTemplate that has no corresponding Label. Make sure the anim you are assigning has a slot in the template.", anim));
    }

    private AnimSet GetSetForTypeName(string animSetName)
    {
        foreach (AnimSet set in this.animSets)
        {
            if (set.Name == animSetName)
            {
                return set;
            }
        }

        // Lookup by name compares against the enum's full type name, namespace included.
        throw new System.ArgumentOutOfRangeException("name", "AnimationSet on AnimTemplate not found by name: " + animSetName);
    }

    private AnimSet GetSetForType(Type typeKey)
    {
        foreach (AnimSet set in this.animSets)
        {
            if (set.IsMatchForType(typeKey))
            {
                return set;
            }
        }

        throw new System.ArgumentOutOfRangeException("typeKey", "AnimationSet not found by type: " + typeKey.Name);
    }

    [Serializable]
    private class AnimSet
    {
        [SerializeField]
        private AnimLabelPair[] animLabelPairs;

        [SerializeField]
        private string name;

        public AnimSet(Type typeKey)
        {
            if (!typeKey.IsEnum)
            {
                throw new ArgumentException("Trying to create an AnimationSet using an invalid enum: " + typeKey.ToString());
            }

            // The full name is what both type matching and Type.GetType rely on. Renaming or
            // moving the enum makes the set invalid.
            this.name = typeKey.FullName;
            var labels = Enum.GetNames(typeKey);
            this.animLabelPairs = CreatePairsForLabels(labels);
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public int Length
        {
            get
            {
                return this.animLabelPairs.Length;
            }
        }

        /// <summary>
        /// Gets a list of the non-null animations in this set.
        /// </summary>
        /// <returns>The all animations non null.</returns>
        public Anim[] GetAllAnims()
        {
            var animSet = new List<Anim>();
            foreach (AnimLabelPair pair in this.animLabelPairs)
            {
                if (pair.Anim != null)
                {
                    animSet.Add(pair.Anim);
                }
            }

            return animSet.ToArray();
        }

        public bool IsMatchForType(Type type)
        {
            // Matching is by name string only, so the same name from another assembly still
            // matches.
            return this.name == type.FullName;
        }

        public Anim GetAnimAtIndex(int index)
        {
            if (index < 0 || index >= this.animLabelPairs.Length)
            {
                throw new IndexOutOfRangeException(string.Format("Tried to access Anim in set {0} at index out of range. Index: {1}", this.Name, index));
            }

            return this.animLabelPairs[index].Anim;
        }

        public void SetAnimAtIndex(int index, Anim anim)
        {
            if (index < 0 || index >= this.animLabelPairs.Length)
            {
                throw new IndexOutOfRangeException(string.Format("Tried to set Anim in set {0} at index out of range. Index: {1}", this.Name, index));
            }

            this.animLabelPairs[index].Anim = anim;
        }

        public string GetLabelAtIndex(int index)
        {
            if (index < 0 || index >= this.animLabelPairs.Length)
            {
                throw new IndexOutOfRangeException(string.Format("Tried to access Label in set {0} at index out of range. Index: {1}", this.Name, index));
            }

            return this.animLabelPairs[index].Label;
        }

        public bool IsTypeValid()
        {
            // Type.GetType with a bare full name only resolves types in the calling assembly or
            // mscorlib; an unresolved type reports the set as invalid.
            Type type = Type.GetType(this.Name);
            return type != null;
        }

        public bool IsInSync()
        {
            if (!this.IsTypeValid())
            {
                return false;
            }

            var labels = Enum.GetNames(Type.GetType(this.Name));
            // Sync means the same names in the same order; values are not compared.
            if (labels.Length != this.animLabelPairs.Length)
            {
                // The sets can't even possibly match length, so it's false.
                return false;
            }

            for (int i = 0; i < labels.Length; i++)
            {
                string labelString = labels[i];
                string pairString = this.animLabelPairs[i].Label;
                if (labelString != pairString)
                {
                    // Found a mismatch, must be out of sync.
                    return false;
                }
            }

            return true;
        }

        public void ReSync()
        {
            // Precondition: the type must resolve (IsAnimSetValid). A null type makes
            // Enum.GetNames throw.
            this.SynWithEnum(Type.GetType(this.name));
        }

        private static AnimLabelPair[] CreatePairsForLabels(string[] labels)
        {
            // A null label array gives an empty set instead of throwing.
            int indexCount = (labels == null) ? 0 : labels.Length;
            var pairs = new AnimLabelPair[indexCount];
            for (int i = 0; i < indexCount; i++)
            {
                pairs[i] = new AnimLabelPair(labels[i]);
            }

            return pairs;
        }

        private void SynWithEnum(Type typeKey)
        {
            // The new pairs are built from current enum names with empty anims, then filled from
            // the old pairs.
            var newPairs = CreatePairsForLabels(Enum.GetNames(typeKey));

            // Copy over references to Anims from the old pair set.
            // The new pairs must be correct in case the Labels got reordered.
            for (int i = 0; i < this.animLabelPairs.Length; i++)
            {
                var pair = this.animLabelPairs[i];
                for (int j = 0; j < newPairs.Length; j++)
                {
                    var newPair = newPairs[j];
                    if (pair.Label == newPair.Label)
                    {
                        newPair.Anim = pair.Anim;
                        break;
                    }
                }
            }

            // Since the new pairs maybe added more labels to the end
            // set the anims up to match in index, until one falls off
            for (int i = 0; i < this.animLabelPairs.Length; i++)
            {
                var pair = this.animLabelPairs[i];
                if (i >= 0 && i < newPairs.Length)
                {
                    var newPair = newPairs[i];
                    if (newPair.Anim == null && pair.Anim != null)
                    {
                        newPair.Anim = pair.Anim;
                    }
                }
            }

            // Set the synced pair
            this.animLabelPairs = newPairs;
        }

        /// <summary>
        /// Pair of Anim/Label used for each element of the set.
        /// </summary>
        [Serializable]
        private class AnimLabelPair
        {
            [SerializeField]
            private Anim anim;

            [SerializeField]
            private string label;

            public AnimLabelPair(string label)
            {
                this.label = label;
                this.anim = null;
            }

            public Anim Anim
            {
                get
                {
                    return this.anim;
                }

                set
                {
                    this.anim = value;
                }
            }

            public string Label
            {
                get
                {
                    return this.label;
                }
            }
        }
    }
}
