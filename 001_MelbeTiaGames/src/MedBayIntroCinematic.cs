/*
 * Holds the hero facing down while a med tech speaks a line one second in. The cinematic has no
 * fixed length and ends from the speech completion callback.
 */
using UnityEngine;
using UnityEngine.Events;

public class MedBayIntroCinematic : CinematicManager
{
    [Header("MedBay Intro Cinematic")]
    [SerializeField] 
    private Talker medTech;

    [SerializeField] 
    private DialogueNode medTechShoutNode;

    [SerializeField]
    private float autoAdvanceTime = -1f;
    
    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(-1);  // let it run until the cinematic is completed by behaviors.
        
        this.AddCinematicEvent(1f, this.ShoutMedTechText);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();
        
        // Look Downward for the lecture
        this.ControlledHero.WantsTo.FaceDirection = Vector2.down;
    }
    
    private void ShoutMedTechText()
    {
        // autoAdvanceTime, -1 by default, is passed through to Speak along with the completion
        // handler.
        this.medTech.Speak(this.medTechShoutNode, null, this.HandleShoutCompleted, null, this.autoAdvanceTime);
    }

    private void HandleShoutCompleted(DialogueNode nodeSpoken, DialogueNode nextNode)
    {
        this.EndCinematic();
    }
}
