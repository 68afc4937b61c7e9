/*
 * Invokes an inspector-set UnityEvent when this object is destroyed.
 */
using UnityEngine;

public class OnDestroyTrigger : MonoBehaviour
{
    public UnityEngine.Events.UnityEvent Action;

    private void OnDestroy()
    {
        Action.Invoke();
    }
}
