/*
 * Forwards animation-driven calls to the CharController on the same GameObject, which Awake
 * caches; each forwarding method does nothing when there is no controller. AE_SetSoundSource picks
 * a humanoid bone that AE_PlaySound then uses as the Wwise emitter, so the source must be set
 * before the sound plays or the event is posted on this GameObject instead. FSMOwners registered
 * through AddEventListener each receive the event name passed to AE_TriggerEvent.
 */
using System.Collections.Generic;
using NodeCanvas.StateMachines;
using UnityEngine;

using Syritro;
using NodeCanvas.BehaviourTrees;
using ParadoxNotion;

public class CharAnimEvReciever : MonoBehaviour
{

    public bool AnimTargetDummy;
    /// <summary>
    /// Stays null when the GameObject has no CharController, which is why every forwarding method
    /// tests it first.
    /// </summary>
    CharController _charController;
    /// <summary>
    /// Null until AE_SetSoundSource runs. It is also null when there is no Animator or the bone is
    /// not mapped, and in that case AE_PlaySound falls back to this GameObject.
    /// </summary>
    private Transform _soundSource;

    /// <summary>
    /// Owners are kept at most once each by AddEventListener, and are called in the order they were
    /// added.
    /// </summary>
    List<FSMOwner> _messageListeners = new List<FSMOwner>();

    void Awake()
    {

        _charController = GetComponent<CharController>();
    }


    /// <summary>
    /// The default value lets a call that passes no emotion set ConversationEmotion.None.
    /// </summary>
    public void AE_SetEmotion(CharController.ConversationEmotion emotion = CharController.ConversationEmotion.None)
    {
        if (_charController)
        {
            _charController.SetEmotion(emotion);
        }
    }

    public void AE_SetPostureAnimation(int index)
    {
        if (_charController)
        {
            _charController.SetPostureIndex(index);
        }
    }

    public void AE_SetPostureAnimationOverride(int index)
    {
        if (_charController)
        {
            _charController.EnforcePostureIndex2(index);
        }
    }

    public void AE_SetConversationAnimation(int index)
    {

		if(_charController)
		{
			_charController.SetConversationAnimation(index);
		}
	}

    /// <summary>
    /// The int is read as a flag: any value above zero enables look IK, so 1 turns it on and 0 or
    /// -3 turns it off.
    /// </summary>
    public void AE_ActivateLookIk(int active)
    {

        if (_charController)
        {
            _charController.UseLookIK = active > 0;
        }
    }

    public void AE_LookAtDirection(CharController.LookDirection direction)
    {
        Log.Info(Tag.Character, "Set Anim event Look direction {0}", direction);
        if (_charController)
        {
            _charController.SetLookDirection(direction);
        }
    }

    public void AE_LookAtMovement(CharacterLookAtDef def)
    {

        if (_charController)
        {
            _charController.SetLookAtDef(def);
        }
    }

    public void AE_SetIdleGesture(int index)
    {
        if (_charController)
        {
            // The second argument is passed as null.
            _charController.SetIdleGesture(index, null);
        }
    }

    public void AE_SetHeadIdleGesture(int index)
    {
        if (_charController)
        {
            _charController.SetIdleHeadGesture(index, null);
        }
    }


    public void AE_SetSoundSource(HumanBodyBones bodypartId)
    {
        // The Animator is looked up on every call rather than cached, so a later swap of the
        // Animator is picked up.
        var animator = GetComponent<Animator>();
        _soundSource = animator ?
            animator.GetBoneTransform(bodypartId) : null;
    }

    public void AE_PlaySound(string soundEvent)
    {
        // The flags argument is 0 and no callback is given. The emitter is the chosen bone's
        // GameObject if one is set.
        AkSoundEngine.PostEvent(soundEvent, _soundSource ? _soundSource.gameObject : gameObject, 0u);
    }

    public void AE_SetEMotionAmount(float amount)
    {

        if (_charController)
        {
            _charController.EmotionAmount = amount;
        }
    }

    public void AE_AttachToRightHand(int objectIndex)
    {

        if (_charController)
        {
            _charController.AttachToHand(objectIndex, true);
        }
    }

    public void AE_AttachToLeftHand(int objectIndex)
    {

        if (_charController)
        {
            _charController.AttachToHand(objectIndex, false);
        }
    }


    public void AE_SpawnInRightHand(GameObject prefab)
    {

        if (_charController)
        {
            _charController.SpawnInHand(prefab, true);
        }
    }

    public void AE_TriggerFullBodyLineAnim(float blendTime)
    {
        if (_charController)
        {
            _charController.PlayFullBodyLineAnimation(blendTime);
        }
    }

    public void AE_SpawnInLeftHand(GameObject prefab)
    {
        if (_charController)
        {
            _charController.SpawnInHand(prefab, false);
        }
    }

    public void AE_DetachLeftHand()
    {
        if (_charController)
        {
            _charController.DetachHandObject(false);
        }
    }


    public void AE_DetachRightHand()
    {
        if (_charController)
        {
            _charController.DetachHandObject(true);
        }
    }

    public void AE_TriggerMicroExpression(ReactionTrigger trigger)
    {
        if (_charController)
        {
            _charController.TriggerMicroExpression(trigger);
        }
    }

    public void AE_TriggerMicroExpressionOnListeners(ReactionTrigger trigger)
    {
        if (_charController)
        {
            _charController.TriggerMicroExpressionOnListeners(trigger);
        }
    }

    public void AE_SetCurrentListener(string actorName)
    {
        if (_charController)
        {
            _charController.SetCurrentListener(actorName);
        }
    }

    public void AE_TriggerEvent(string eventId)
    {

        // Each registered FSMOwner gets the same event name, in registration order.
        foreach (var listener in _messageListeners)
        {
            listener.SendEvent(eventId);
        }
    }

    public void AddEventListener(FSMOwner owner)
    {
        // The Contains check keeps an owner from being added twice, so AE_TriggerEvent never sends
        // one event to it twice.
        if (!_messageListeners.Contains(owner))
        {
            _messageListeners.Add(owner);
        }
    }

    public void RemoveEventListener(FSMOwner owner)
    {
        if (_messageListeners.Contains(owner))
        {
            _messageListeners.Remove(owner);
        }
    }



}
