/*
 * Attaches and removes runtime feature modules on character GameObjects: conversation, VK response
 * and question, gunplay, and attacker gaze. The conversation modules reuse a ConversationTool
 * found on a child of the character, or create one by moving the children of a prefab onto the
 * character. Gunplay either drives a supplied FSMOwner or builds a BehaviourTreeOwner whose
 * blackboard variables come from a cloned template. It then adds head and body hit colliders under
 * the character's bones, and their pointer triggers send shot events to that graph. Removal finds
 * objects by their names ("Root", "GP_HeadCollider", "GP_BodyCollider", "CharacterCollider",
 * "AttackerGazeModule"), so these names must match what the add methods and the character
 * hierarchy use.
 */
using Syritro;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using ParadoxNotion.Services;
using UnityEngine;


public class CharacterModule : MonoBehaviour
{
    /// <summary>
    /// Prefab whose children are moved onto a character by CreateConverstationTool; the prefab's
    /// own root is destroyed afterwards.
    /// </summary>
    [SerializeField] private GameObject _conversationPrefabVK;
    [SerializeField] private BehaviourTree _gunPlayBehaviour;
    /// <summary>
    /// Template that is cloned for each character. Only its variables are handed to the character's
    /// own Blackboard.
    /// </summary>
    [SerializeField] private Blackboard _gunPlayBlackboard;
    [SerializeField] private RuntimeAnimatorController _gunPlayAnimCtrl;
    [SerializeField] private GameObject _gunPrefab;

    public RuntimeAnimatorController GunPlayAnimCtrl { get { return _gunPlayAnimCtrl; } set { _gunPlayAnimCtrl = value; } }


    
    /// <summary>
    /// Each call adds a new ConversationActor. The actor name is the controller's CharacterName in
    /// lower case, so "Guard" becomes "guard"; without a controller the name is left unset.
    /// </summary>
    public void AddConversationModule(GameObject character, RuleEngine ruleEngine)
    {
        var conversationActor = character.AddComponent<ConversationActor>();
        var controller = character.GetComponent<CharController>();
        conversationActor.ConversationTarget = controller;
        conversationActor.RuleEngine = ruleEngine;
        conversationActor.ConversationTool = GetConversationTool(character.transform);
        if (!conversationActor.ConversationTool)
        {
            conversationActor.ConversationTool = CreateConverstationTool(character.transform);
        }

        if (controller)
        {
            conversationActor.ActorName = controller.CharacterName.ToLower();
        }
    }

    public void AddVKResponseModule(GameObject character, VKEngine engine)
    {
        var vkResponseActor = character.AddComponent<VKResponseActor>();
        var controller = character.GetComponent<CharController>();
        vkResponseActor.VKEngine = engine;
        vkResponseActor.CharController = controller;
        vkResponseActor.ConversationTool = GetConversationTool(character.transform);
        if (!vkResponseActor.ConversationTool)
        {
            vkResponseActor.ConversationTool = CreateConverstationTool(character.transform);
        }

        // AssureComponent keeps one VKAnimEvReceiver per character, shared with
        // AddVKQuestionModule, and the engine from the latest call replaces the earlier one.
        var vkAnimReceiver = AssureComponent(typeof(VKAnimEvReceiver), character) as VKAnimEvReceiver;
        vkAnimReceiver.Engine = engine;

        
    }

    /// <summary>
    /// Returns the existing component of the given type, or adds one if the GameObject has none.
    /// </summary>
    private Component AssureComponent(System.Type componentType, GameObject go)
    {
        Component component = go.GetComponent(componentType);

        if (!component)
        {
            component = go.AddComponent(componentType);
        }

        return component;
    }

    public void AddVKQuestionModule(GameObject character, VKEngine engine)
    {
        var vkQuestionActor = character.AddComponent<VKQuestionActor>();
        var controller = character.GetComponent<CharController>();
        vkQuestionActor.CharController = controller;
        vkQuestionActor.ConversationTool = GetConversationTool(character.transform);
        if (!vkQuestionActor.ConversationTool)
        {
            vkQuestionActor.ConversationTool = CreateConverstationTool(character.transform);
        }

        var vkAnimReceiver = AssureComponent(typeof(VKAnimEvReceiver), character) as VKAnimEvReceiver;
        vkAnimReceiver.Engine = engine;


    }

    private void SetConversationColliderActive(GameObject character, bool active)
    {
        var collider = GetConversationCollider(character);
        if (collider)
        {
            collider.SetActive(active);
        }
    }

    /// <summary>
    /// Searches only direct children and returns the first one named "CharacterCollider", or null
    /// when there is none.
    /// </summary>
    private GameObject GetConversationCollider(GameObject character)
    {
        var count = character.transform.childCount;
        for (int i = 0; i < count; i++)
        {
            var child = character.transform.GetChild(i);
            if (child.name == "CharacterCollider")
            {
                return child.gameObject;
            }
        }
        return null;
    }


    /// <summary>
    /// Returns without changing anything unless the controller, its head and root bones, the
    /// behaviour tree and the blackboard template all exist. headSupport decides whether head hits
    /// raise "ShotHead" or "ShotBody". gunSupport adds an enemy gun.
    /// </summary>
    public void AddGunPlayModule2(GameObject character, FSMOwner fsmOwner, bool headSupport, bool gunSupport)
    {
        var controller = character.GetComponent<CharController>();
        var headBone = controller ? controller.HeadParentBone : null;
        var rootBone = controller ? controller.RootBone : null;
        if (!headBone || !rootBone || !_gunPlayBehaviour || !_gunPlayBlackboard || !controller)
        {
            return;
        }

        var akGameObj = character.GetComponent<AkGameObj>();
        if (!akGameObj)
        {
            character.AddComponent<AkGameObj>();
        }

        // Upcasting the FSMOwner lets both branches, and the shot listeners below, use one graph
        // reference; it is null when no FSM was passed.
        GraphOwner graph = fsmOwner;

        if (graph)
        {
            // When an FSM drives the character, any BehaviourTreeOwner already on it is destroyed,
            // leaving the supplied FSM as the graph.
            var existingTreeOwner = character.gameObject.GetComponent<BehaviourTreeOwner>();
            if (existingTreeOwner != null)
            {
                Destroy(existingTreeOwner);
            }
        }
        else
        {
            // Instantiating the Blackboard component clones its whole GameObject. That clone is
            // destroyed once its variables have been assigned.
            var blackboardClone = Instantiate(_gunPlayBlackboard);
            graph = character.gameObject.GetComponent<BehaviourTreeOwner>();
            if (!graph)
            {
                graph = character.gameObject.AddComponent<BehaviourTreeOwner>();
            }

            var blackBoard = character.GetComponent<Blackboard>();
            if (blackBoard == null)
            {
                blackBoard = character.AddComponent<Blackboard>();
            }

            blackBoard.variables = blackboardClone.variables;
            (graph as BehaviourTreeOwner).behaviour = _gunPlayBehaviour;
            graph.blackboard = blackBoard;
            // Started only after the behaviour and blackboard are assigned, so the tree runs with
            // the gunplay variables.
            graph.StartBehaviour();
            Destroy(blackboardClone.gameObject);
        }

        var messageRouter = character.GetComponent<MessageRouter>();
        if (!messageRouter)
        {
            character.AddComponent<MessageRouter>();
        }

        var collider = GetConversationCollider(character);
        if (!collider)
        {
            // Returning here leaves the graph, AkGameObj and MessageRouter that were added above
            // in place.
            Log.Error(Tag.Character, "Character missing collider. Failed to add module");
            return;
        }
        collider.SetActive(true);

        if (_gunPlayAnimCtrl)
        {
            // The controller swap is followed by EvaluateAnimatorSupport, and root motion is then
            // turned off on the character's Animator.
            controller.SetAnimatorController(_gunPlayAnimCtrl);
            controller.EvaluateAnimatorSupport();
            var animator = controller.gameObject.GetComponent<Animator>();
            if (animator)
            {
                animator.applyRootMotion = false;
            }
        }

        // The handler sits on the conversation collider and holds two hit colliders: slot 0 is the
        // head sphere and slot 1 is the body box.
        var collisionHandler = collider.AddComponent<GunplayCollissionHandler>();


        collisionHandler.HitColliders = new Collider[2];
        var head = new GameObject();
        head.name = "GP_HeadCollider";
        head.layer = character.layer;
        head.transform.SetParent(headBone, false);
        var visual = head.AddComponent<GunHitVisual>();
        visual.HitType = HitType.Flesh;
        var sphereCollider = head.AddComponent<SphereCollider>();
        // Values are in the head bone's local space: the sphere is centred 0.1 up from the bone
        // with a radius of 0.16, and both scale with the bone.
        sphereCollider.center = new Vector3(0, 0.1f, 0);
        sphereCollider.radius = 0.16f;
        var pointer = head.AddComponent<GunToolPointerDownTrigger>();
        var shotEvent = new DollyPointerUnityEvent();
        shotEvent.AddListener((data) =>
        {
            // headSupport is captured when the listener is created: true sends "ShotHead", false
            // sends "ShotBody", so a head hit counts as a body hit.
            graph.SendEvent(headSupport ? "ShotHead" : "ShotBody");
        });
        pointer.Trigger = shotEvent;
        collisionHandler.HitColliders[0] = sphereCollider;



        //set Body Reciever
        // The head variable is reused for the body object; the head object is already parented to
        // its bone and stays in place.
        head = new GameObject();
        head.name = "GP_BodyCollider";
        head.layer = character.layer;
        // The body box has a size of 1 x 1.2 x 1 and keeps its default zero centre, so it sits
        // centred on the root bone.
        head.transform.SetParent(rootBone, false);
        visual = head.AddComponent<GunHitVisual>();
        visual.HitType = HitType.Flesh;
        var boxCollider = head.AddComponent<BoxCollider>();
        boxCollider.size = new Vector3(1, 1.2f, 1f);
        collisionHandler.HitColliders[1] = boxCollider;

        pointer = head.AddComponent<GunToolPointerDownTrigger>();
        shotEvent = new DollyPointerUnityEvent();
        shotEvent.AddListener((data) =>
        {
            // Body hits send "ShotBody" whatever headSupport is.
            graph.SendEvent("ShotBody");
        });
        pointer.Trigger = shotEvent;






        if (gunSupport)
        {
            if (_gunPrefab)
            {
                // The gun keeps its prefab-local pose under the right prop bone. The EnemyGun
                // handed to the new GunPlayAnimEvReciever is null if the prefab lacks that
                // component.
                var gun = Instantiate(_gunPrefab);
                var enemyGun = gun.GetComponent<EnemyGun>();
                gun.transform.SetParent(controller.PropBoneRight, false);
                var animEvReciever = controller.gameObject.AddComponent<GunPlayAnimEvReciever>();
                animEvReciever.Gun = enemyGun;
            }
        }
    }

    public void AddGunPlayModule(GameObject character)
    {
        // No FSM is passed, so this path builds the behaviour tree from the template, enables head
        // shots and spawns no gun.
        AddGunPlayModule2(character, null, true, false);
    }

    /// <summary>
    /// Destroys the gun and its receiver first. The root bone is found here as a direct child named
    /// "Root" rather than through the controller, and when the head or root bone is missing the
    /// method returns before the colliders, collision handler, tree and blackboard are removed.
    /// </summary>
    public void RemoveGunPlayModule(GameObject character)
    {
        var controller = character.GetComponent<CharController>();
        var gunPlayerReciever = controller ? controller.gameObject.GetComponent<GunPlayAnimEvReciever>() : null;
        if (gunPlayerReciever)
        {
            if (gunPlayerReciever.Gun)
            {
                Destroy(gunPlayerReciever.Gun.gameObject);
            }
            Destroy(gunPlayerReciever);
        }

        
        var headBone = controller ? controller.HeadParentBone : null;

        var count = character.transform.childCount;
        Transform rootBone = null;
        for(int i= 0; i < count; i++) 
        {
            var child = character.transform.GetChild(i); 
            if (child.name == "Root")
            {
                rootBone = child;
                break;
            }
        }

        if (!headBone || !rootBone)
        {
            return;
        }
        DeleteCollider(rootBone, "GP_BodyCollider");
        DeleteCollider(headBone, "GP_HeadCollider");


        // Leaves the conversation collider active once the gunplay parts are gone.
        SetConversationColliderActive(character, true);

        var collider = GetConversationCollider(character);
        var collisionHandler = collider ? collider.GetComponent<GunplayCollissionHandler>() : null;
        if (collisionHandler)
        {
            Destroy(collisionHandler);
        }

        var behaviour = character.GetComponent<BehaviourTreeOwner>();
        if (behaviour)
        {
            // The behaviour is stopped before its owner component is destroyed.
            behaviour.StopBehaviour();
            Destroy(behaviour);
        }

        Destroy(character.GetComponent<Blackboard>());

    }

    /// <summary>
    /// Only the first direct child with the matching name is destroyed.
    /// </summary>
    private void DeleteCollider(Transform parent, string colliderName)
    {
        var count = parent.childCount;

        for (int i = 0; i < count; i++)
        {
            var child = parent.GetChild(i);
            if (child.name == colliderName)
            {
                Destroy(child.gameObject);
                break;
            }
        }
    }

    /// <summary>
    /// Each call adds another child with a sphere trigger of radius 4, centred 2 units above the
    /// character. Gaze entering that sphere sends attackerEvent to the given FSM.
    /// </summary>
    public void AddAttackerGazeModule(GameObject character, FSMOwner reciever, string attackerEvent)
    {
        var attackerGazeModule = new GameObject();
        attackerGazeModule.name = "AttackerGazeModule";
        attackerGazeModule.transform.SetParent(character.transform, false);
        var collider = attackerGazeModule.AddComponent<SphereCollider>();
        collider.radius = 4;
        collider.center = new Vector3(0, 2f, 0);

        GazeEnterTrigger pointer = attackerGazeModule.AddComponent<GazeEnterTrigger>();
       DollyGazeUnityEvent gazeEvent = new DollyGazeUnityEvent();
        gazeEvent.AddListener((data) =>
        {
            reciever.SendEvent(attackerEvent);
        });
 
        pointer.Trigger = gazeEvent;
    }


    /// <summary>
    /// Removes only the first direct child named "AttackerGazeModule".
    /// </summary>
    public void RemoveAttackerGazeModule(GameObject character)
    {

        var count = character.transform.childCount;
        for (int i = 0; i < count; i++)
        {
            var child = character.transform.GetChild(i);
            if (child.name == "AttackerGazeModule")
            {
                Destroy(child.gameObject);
                return;
            }
        }
    }

    /// <summary>
    /// Returns the ConversationTool of the last moved child that has one, or null if none of them
    /// does.
    /// </summary>
    private ConversationTool CreateConverstationTool(Transform character)
    {
        //instantiate
        ConversationTool conversationTool = null;
        var conversationPrefab = Instantiate(_conversationPrefabVK);
        var count = conversationPrefab.transform.childCount;
        // The count is taken once, before children are reparented; SetParent moves each child out
        // of this list, so the next one is always first.
        for (int i = 0; i < count; i++)
        {
            var child = conversationPrefab.transform.GetChild(0);
            child.SetParent(character.transform, false);
            var conversation = child.GetComponent<ConversationTool>();
            if (conversation)
            {
                conversationTool = conversation;
            }
        }
        // Only the emptied prefab root is destroyed, since all of its children have already been
        // reparented.
        Destroy(conversationPrefab);

        return conversationTool;
    }

    /// <summary>
    /// Checks direct children only and returns the first ConversationTool found, or null, which
    /// makes the callers create one.
    /// </summary>
    private ConversationTool GetConversationTool(Transform character)
    {
        ConversationTool conversationTool = null;
        var count = character.transform.childCount;
        for (int i = 0; i < count; i++)
        {
            var child = character.transform.GetChild(i);
            ConversationTool conversation = child.GetComponent<ConversationTool>();
            if (conversation != null)
            {
                conversationTool = conversation;

                break;
            }

        }

        return conversationTool;
    }




}
