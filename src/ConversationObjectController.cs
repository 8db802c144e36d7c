/*
 * Lazily instantiates the prefab under the given transform on first use, then shows or hides that
 * single instance; because Awake hides it, the instance is created at startup.
 */
using UnityEngine;

public class ConversationObjectController : MonoBehaviour
{
    [SerializeField]
    private ConversationObject _prefab;

    [SerializeField]
    private Transform _instantiationTransform;

    private ConversationObject _instance;

    private void Awake()
    {
        HideConversationObject();
    }

    private ConversationObject instance
    {
        get
        {
            // Unity's null check also recreates the instance if it was destroyed.
            if (_instance == null)
            {
                _instance = Instantiate(_prefab, _instantiationTransform);
            }

            return _instance;
        }
    }

    public void ShowConversationObject()
    {
        instance.Show();
    }

    public void HideConversationObject()
    {
        instance.Hide();
    }
}
