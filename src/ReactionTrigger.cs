/*
 * Empty asset type that the editor's Create menu can make under Param.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CharacterBehavior", menuName = "Param/ReactionTrigger", order = 1)]
public class ReactionTrigger : ScriptableObject {
    public ReactionTrigger() {

    }
}
