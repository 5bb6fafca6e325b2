/*
 * Tracks the buffs active on the WorldObject this component sits beside, and is the entry point
 * for applying, querying, cancelling and ticking them. ApplyBuff first checks blocking templates,
 * then resolves a repeated template through its MultiApplicationMode, and finally cancels any
 * buffs the new template overrides. When a Buff.Notify.BuffEnded message arrives, the ended buff
 * is dropped from the list, but only after the current UpdateBuffs pass finishes. Each addition or
 * removal sends a message to Owner and raises the matching C# event. Initialize must run first,
 * because it creates both lists and resolves Owner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MelbeTiaGames.StateMachine;

using System.Linq;
using MelbeTiaGames.Tools;

public class BuffUser : RBMonoBehaviour, IMessageReceiver
{
	/// <summary>
	/// A single static dispatcher serves every BuffUser, and SendMsg passes this instance so the
	/// message reaches the right receiver.
	/// </summary>
	private static MessageDispatcher<BuffUser> dispatcher = new MessageDispatcher<BuffUser>();

	public enum AnimID
	{
		FreezeStart,
		FreezeLoop,
		FreezeEnd,
	}

	public static class Notify
	{
		public struct BuffApplied { public BuffUser BuffUser; }
		public struct BuffChanged { public BuffUser BuffUser; }
		public struct BuffRemoved { public BuffUser BuffUser; }
	}

	public event Action<BuffTemplate> BuffApplied;
	public event Action<BuffTemplate> BuffRemoved;

	public WorldObject Owner { get; private set; }

	[Header("Buff User")]
	[SerializeField, BackingFieldTooltip] FX freezeTapFXPrefab;
	public FX FreezeTapFXPrefab { get { return freezeTapFXPrefab; } }

	/// <summary>
	/// Order matters: ApplyBuffsToStat feeds each buff's result into the next buff.
	/// </summary>
	[Space, ReadOnly, SerializeField] List<Buff> activeBuffs;

	/// <summary>
	/// This is true only inside UpdateBuffs, and while it is true, ended buffs are queued in
	/// expiringBuffs instead of being removed.
	/// </summary>
	bool isUpdating;
	List<Buff> expiringBuffs;

	public List<Buff> ActiveBuffs
	{
		get { return activeBuffs; }
	}

	public static BuffUser CreateComponent(WorldObject target)
	{
		return target.gameObject.AddComponent<BuffUser>();
	}

	public void SendMsg<T>(T msg) where T : struct
	{
		dispatcher.Dispatch<T>(this, msg);
	}

	void Handle(Buff.Notify.BuffEnded buffMsg)
	{
		// if buffs are being updated the list will be modified during item updating so we defer removing these from the list
		if (isUpdating)
		{
			expiringBuffs.Add(buffMsg.Buff);
		}
		else
		{
			RemoveBuffFromTrackingList(buffMsg.Buff);
		}
	}

	/// <summary>
	/// Updates the buff durations and removes ended ones
	/// </summary>
	public void UpdateBuffs(float dT)
	{
		isUpdating = true;
		// The loop enumerates a pooled copy, so buffs added or removed while the updates run do
		// not change the list being walked.
		var buffUpdateList = ListPool.Allocate<Buff>(activeBuffs);
		foreach (var buff in buffUpdateList)
		{
			buff.UpdateBuff(dT);
		}

		foreach (var buff in expiringBuffs)
		{
			RemoveBuffFromTrackingList(buff);
		}

		expiringBuffs.Clear();
		// isUpdating is cleared last, so any BuffEnded that arrives afterwards removes its buff
		// immediately.
		ListPool.Free(buffUpdateList);
		isUpdating = false;
	}

	/// <summary>
	/// Applies a buff from the template, following its multiple application mode
	/// </summary>
	public Buff ApplyBuff(BuffTemplate buffTemplateToApply)
	{
		Buff appliedBuff = null;

		// A blocked template returns null before any refresh, stacking or override cancellation
		// happens.
		if (IsBuffPreventedByExistingBuffs(buffTemplateToApply))
		{
			return null;
		}

		// Only the first active buff from the same template is matched, because every case returns
		// inside the loop.
		for (int i = 0; i < activeBuffs.Count; ++i)
		{
			var existingBuff = activeBuffs[i];
			if (existingBuff.Template == buffTemplateToApply)
			{
				var multiApp = buffTemplateToApply.MultiApplicationMode;
				switch (multiApp)
				{
					case BuffTemplate.MultipleApplicationMode.RefreshExisting:
						existingBuff.Refresh();
						Owner.SendMsg(new Notify.BuffChanged { BuffUser = this });
						appliedBuff = existingBuff;
						break;
					case BuffTemplate.MultipleApplicationMode.ReplaceExisting:
						// End the buff, but don't wait until animation is done.
						existingBuff.Cancel();
						appliedBuff = BuffTemplate.SpawnBuff(buffTemplateToApply, this, null);
						AddBuffToTrackingList(appliedBuff);
						break;
					// Apply a new instance on top.
					case BuffTemplate.MultipleApplicationMode.StackInstances:
						appliedBuff = BuffTemplate.SpawnBuff(buffTemplateToApply, this, null);
						AddBuffToTrackingList(appliedBuff);
						break;
					case BuffTemplate.MultipleApplicationMode.StackIntensity:
						// Three applications of the same template leave one buff whose
						// IntensityCount is two above its spawned value.
						existingBuff.IntensityCount++;
						Owner.SendMsg(new Notify.BuffChanged { BuffUser = this });
						appliedBuff = existingBuff;
						break;
					// Returning here skips CancelBuffsDueToAppliedBuff, so an ignored application
					// cancels nothing.
					case BuffTemplate.MultipleApplicationMode.IgnoreNew:
						return null;
				}

				// On the matched path, cancellation runs after the buff is applied; on the fresh
				// path below, it runs before spawning.
				CancelBuffsDueToAppliedBuff(buffTemplateToApply);
				return appliedBuff;
			}
		}
		// If there are no previously applied identical buffs, then we just create a new buff, and add it in.
		CancelBuffsDueToAppliedBuff(buffTemplateToApply);
		appliedBuff = BuffTemplate.SpawnBuff(buffTemplateToApply, this, null);
		AddBuffToTrackingList(appliedBuff);

		return appliedBuff;
	}

	public bool HasBuffOfTemplate(BuffTemplate buff)
	{
		return GetBuff(buff) != null;
	}

	/// <summary>
	/// Gets the active buff created from the given template.
	/// </summary>
	public Buff GetBuff(BuffTemplate buffTemplate)
	{
		foreach (var buff in activeBuffs)
		{
			if (buff.Template == buffTemplate)
			{
				return buff;
			}
		}

		return null;
	}

	public void CancelBuffsThatModifyStat(StatDescriptor statDescriptor)
	{
		// Matches are collected first and cancelled in a second pass, so no Cancel call runs while
		// activeBuffs is enumerated.
		var buffsToCancel = new List<Buff>();
		foreach (var buff in activeBuffs)
		{
			if (buff.Template.Behavior == BuffTemplate.BehaviorMode.ModifyStat)
			{
				// The default struct Equals requires the stat type and all three damage flag
				// fields to be identical, which is stricter than the overlap test in TryApply.
				if (buff.Template.StatModifier.StatDescriptor.Equals(statDescriptor))
				{
					buffsToCancel.Add(buff);
				}
			}
		}

		foreach (var buff in buffsToCancel)
		{
			buff.Cancel();
		}
	}

	public void CancelBuffsOfTemplate(BuffTemplate buffTemplate)
	{
		var buffsToCancel = new List<Buff>();
		foreach (var buff in activeBuffs)
		{
			if (buff.Template == buffTemplate)
			{
				buffsToCancel.Add(buff);
			}
		}

		foreach (var buff in buffsToCancel)
		{
			buff.Cancel();
		}
	}

	/// <summary>
	/// Applies the buffs to stat.
	/// </summary>
	/// <param name="statDescriptor">Stat type.</param>
	/// <param name="initialValue">Initial value.</param>
	public float ApplyBuffsToStat(StatDescriptor statDescriptor, float initialValue)
	{
		var modifiedStat = initialValue;
		foreach (var item in activeBuffs)
		{
			// Each buff gets the running value plus the untouched initial value, so later buffs
			// build on earlier results.
			modifiedStat = item.ApplyModificationsToStatValue(statDescriptor, modifiedStat, initialValue);
		}

		return modifiedStat;
	}

	protected override void Initialize()
	{
		base.Initialize();

		activeBuffs = new List<Buff>();
		expiringBuffs = new List<Buff>();

		// Owner comes from the same GameObject and receives every BuffApplied, BuffChanged and
		// BuffRemoved message.
		this.Owner = GetComponent<WorldObject>();
	}

	bool IsBuffPreventedByExistingBuffs(BuffTemplate buffTemplateToApply)
	{
		for (int i = 0; i < this.activeBuffs.Count; ++i)
		{
			// A buff is blocked when any active buff's template lists it in PreventBuffs.
			if (activeBuffs[i].Template.PreventBuffs.Contains(buffTemplateToApply))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Cancels all active buffs that are canceled by the applied buff.
	/// </summary>
	void CancelBuffsDueToAppliedBuff(BuffTemplate appliedBuffTemplate)
	{
		var buffsToCancel = new List<Buff>();
		foreach (var buff in activeBuffs)
		{
			if (buff.Template.CanceledByBuffs.Contains(appliedBuffTemplate))
			{
				buffsToCancel.Add(buff);
			}
		}

		foreach (var buff in buffsToCancel)
		{
			buff.Cancel();
		}
	}

	void AddBuffToTrackingList(Buff buff)
	{
		activeBuffs.Add(buff);
		// The Owner message is sent before the BuffApplied event, and RemoveBuffFromTrackingList
		// keeps the same order.
		Owner.SendMsg(new Notify.BuffApplied { BuffUser = this });

		if (BuffApplied != null)
		{
			BuffApplied(buff.Template);
		}
	}

	void RemoveBuffFromTrackingList(Buff buff)
	{
		activeBuffs.Remove(buff);
		Owner.SendMsg(new Notify.BuffRemoved { BuffUser = this });

		if (BuffRemoved != null)
		{
			BuffRemoved(buff.Template);
		}
	}
}
