/*
 * Switches characters between activation states as the player moves between nodes. On Start, each
 * configured node name is registered with a sibling NodeListener and indexed by name. Each time
 * that listener's pre-teleport event fires, the activation states listed for the current node are
 * applied. Characters changed by an earlier node but not listed for the current one go back to
 * Activated, and so does every changed character when this component is disabled. OnEnable
 * subscribes the handler and OnDisable unsubscribes it, while Start builds the lookup the handler
 * reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterActivationMan : MonoBehaviour
{
    #region Inner Classes
    [Serializable]
    public class CharacterActivation
    {
        public CharController Character;
        public CharController.ActivationState ActivationState;
    }

    [Serializable]
    public class NodeInfo
    {
        public string NodeName;
        public CharacterActivation[] CharacterActivations = new CharacterActivation[0];
    }
    #endregion

    #region Member Variables
    private NodeListener _nodeListener;
    /// <summary>
    /// Keyed by NodeName; Dictionary.Add throws on a repeated key, so each NodeInfos entry needs a
    /// distinct NodeName.
    /// </summary>
    private Dictionary<string, NodeInfo> _nodeInfoDict;
    /// <summary>
    /// Every character any node has changed so far; entries are never removed, and this is the set
    /// that gets restored to Activated.
    /// </summary>
    private List<CharController> _affectedCharacters;

    public NodeInfo[] NodeInfos = new NodeInfo[0];
    #endregion

    #region MonoBehavior
    void Start()
    {
        _nodeListener = GetComponent<NodeListener>();

        if (!_nodeListener)
        {
            return;
        }

        _affectedCharacters = new List<CharController>();
        _nodeInfoDict = new Dictionary<string, NodeInfo>();
        // Replaces whatever node list the listener had with exactly the names configured here.
        _nodeListener.Nodes = new List<string>();

        foreach (NodeInfo nodeInfo in NodeInfos)
        {
            _nodeListener.Nodes.Add(nodeInfo.NodeName);
            _nodeInfoDict.Add(nodeInfo.NodeName, nodeInfo);
        }
    }

    void OnNodeEntered()
    {
        List<CharController> curAffectedCharacters = new List<CharController>();
        string curNodeName = Syritro.App_Base<DollyApp>.Instance.NodeManager.CurrentNode.name;

        if (_nodeInfoDict.ContainsKey(curNodeName))
        {
            NodeInfo nodeInfo = _nodeInfoDict[curNodeName];

            foreach (CharacterActivation charAct in nodeInfo.CharacterActivations)
            {
                if (charAct.Character)
                {
                    // Kept free of duplicates so the restore loops visit each character once.
                    if (!_affectedCharacters.Contains(charAct.Character))
                    {
                        _affectedCharacters.Add(charAct.Character);
                    }

                    charAct.Character.SetActivation(charAct.ActivationState);
                    curAffectedCharacters.Add(charAct.Character);
                }
                else
                {
                    Syritro.Log.Error(Tag.Character, "Character in node {0} is NULL", curNodeName);
                }
            }
        }

        // Example: node A sets X and Y to some state and node B lists only X; on entering B, Y is
        // not in curAffectedCharacters and is set back to Activated.
        foreach (CharController affectCharacter in _affectedCharacters)
        {
            if (!curAffectedCharacters.Contains(affectCharacter))
            {
                affectCharacter.SetActivation(CharController.ActivationState.Activated);
            }
        }
    }

    void OnDisable()
    {
        if (_affectedCharacters != null)
        {
            foreach (CharController character in _affectedCharacters)
            {
                if (character)
                {
                    character.SetActivation(CharController.ActivationState.Activated);
                }
            }
        }

        if (_nodeListener)
        {
            _nodeListener.OnPreTeleportTo.RemoveListener(OnNodeEntered);
        }
    }

    void OnEnable()
    {
        _nodeListener = GetComponent<NodeListener>();

        if (_nodeListener)
        {
            _nodeListener.OnPreTeleportTo.AddListener(OnNodeEntered);
        }
    }
    #endregion
}
