/*
 * On enable, moves this object under the node named NodeName while keeping its world pose, and
 * forwards pointer clicks to OnClick.
 */
using Syritro;
using UnityEngine;
using UnityEngine.EventSystems;
using App = DollyApp;

public class ProxyNode : MonoBehaviour, IPointerClickHandler
{
    public PointerUnityEvent OnClick;

    public string NodeName;

    private void OnEnable()
    {
        if ( App.Instance != null )
        {
            TeleportNode node;
            // An unknown name leaves node null and the parent unchanged.
            App.Instance.NodeManager.GetNodeByName( NodeName, out node );
            if( node )
                transform.SetParent( node.transform, true );
        }
    }

    public void OnPointerClick( PointerEventData eventData )
    {
        OnClick.Invoke(eventData);
    }
}
