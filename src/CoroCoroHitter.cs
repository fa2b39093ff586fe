/*
 * Parents any object entering its trigger to the ball, disables that collider so it cannot fire
 * again, then invokes the configured event.
 */
using UnityEngine;
using UnityEngine.Events;

public class CoroCoroHitter : MonoBehaviour
{
    [SerializeField]
    private Transform _tran_katamari;

    [SerializeField]
    private UnityEvent _event=new UnityEvent();

    void Start()
    {
    }

    void Update()
    {
    }

    void OnTriggerEnter(Collider other)
    {
        other.gameObject.transform.SetParent(_tran_katamari);
        other.enabled = false;
        _event.Invoke();
    }
}
