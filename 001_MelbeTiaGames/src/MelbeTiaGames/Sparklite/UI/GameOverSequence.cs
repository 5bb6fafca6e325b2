/*
 * Base for game-over sequences: GameOver passes in a completion callback, then calls Prepare and
 * StartSequence, and subclasses can report QuitToTown or Retry through OnFinishedCallback.
 */
namespace MelbeTiaGames.Sparklite.UI
{
    using System;
    using DG.Tweening;
    using MelbeTiaGames.Tools;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public abstract class GameOverSequence : RBMonoBehaviour
    {
        public enum GameOverInput
        {
            QuitToTown,
            Retry,
        }

        protected Action<GameOverInput> OnFinishedCallback { get; private set; }

        /// <summary>
        /// Stores the callback before InitializeDerived runs, and leaves the object inactive.
        /// </summary>
        public void Initialize(Action<GameOverInput> onFinishCallback)
        {
            this.OnFinishedCallback = onFinishCallback;
            this.gameObject.SetActive(false);
            this.InitializeDerived();
        }

        public abstract void Prepare();

        public abstract void StartSequence();

        protected abstract void InitializeDerived();
    }
}
