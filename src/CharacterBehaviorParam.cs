/*
 * Defines a creatable asset of per-character behaviour data: a name, a gender, emotions tied to
 * reaction triggers, and, for each behaviour state, seated and standing postures, gestures, head
 * gestures and look directions, each with a Probability weight.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CharacterBehavior", menuName = "Param/CharacterBehavior", order = 1)]
public class CharacterBehaviorParam : ScriptableObject
{
    [System.Serializable]
    public class StateSetting
    {
        public CharacterBehaviour.BehaviorState State;
        public GesturePosture[] GestureDefsSeated = new GesturePosture[0];
        public int[] PosturesSeated = new int[0];
        public Posture[] SeatedPostures = new Posture[0];
        public GesturePosture[] GestureDefsStanding = new GesturePosture[0];
        public int[] PosturesStanding = new int[0];
        public Posture[] StandingPostures = new Posture[0];
        public int[] HeadGestures = new int[0];
        public ValidLookDirection[] ValidLookDirections = new ValidLookDirection[0];

        /// <summary>
        /// Only the state is set; every array starts empty through its field initializer.
        /// </summary>
        public StateSetting(CharacterBehaviour.BehaviorState state)
        {
            State = state;
        }
    }

    [System.Serializable]
    public class ValidLookDirection
    {
        public CharController.LookDirection Direction;
        /// <summary>
        /// Defaults to 1 when the entry is made with the parameterless constructor.
        /// </summary>
        public float Probability = 1.0f;

        public ValidLookDirection()
        {
        }

        public ValidLookDirection(CharController.LookDirection direction, float probability)
        {
            Probability = probability;
            Direction = direction;
        }
    }

    [System.Serializable]
    public class Posture
    {
        public int PostureIndex;
        public float Probability = 1.0f;
    }

    [System.Serializable]
    public class GesturePosture
    {
        public int PostureIndex;
        public int GestureIndex;
        public float Probability = 1.0f;
    }

    [System.Serializable]
    public class TriggeredReaction
    {
        public ReactionTrigger Trigger;
        public CharController.ConversationEmotion Emotion;
    }

    public TriggeredReaction[] TriggeredReactions;
    public CharacterBehaviour.CharacterGender Gender;
    public string CharacterName;

    /// <summary>
    /// Starts with one entry for each of the four BehaviorState values, in enum order, and each
    /// entry's arrays are empty.
    /// </summary>
    public StateSetting[] StateSettings =
    {
        new StateSetting(CharacterBehaviour.BehaviorState.Idle),
        new StateSetting(CharacterBehaviour.BehaviorState.Interacting),
        new StateSetting(CharacterBehaviour.BehaviorState.Attentive),
        new StateSetting(CharacterBehaviour.BehaviorState.Talking)
    };
}
