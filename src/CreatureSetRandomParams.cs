/*
 * On clients, a coroutine keeps feeding a child Animator random tail, eye and head parameters
 * every half second. While the animator is disabled it checks again only every ten seconds.
 */
using System.Collections;
using UnityEngine;

public class CreatureSetRandomParams : MonoBehaviour
{
    private WaitForSeconds _yeildAmount;
    private Animator _animator;
    private WaitForSeconds _slowYield;

    public void Start()
    {
        // The cached WaitForSeconds objects are reused on every loop pass.
        _yeildAmount = _yeildAmount ?? new WaitForSeconds(0.5f);
        _slowYield = _slowYield ?? new WaitForSeconds(10f);
        _animator = _animator ?? GetComponentInChildren<Animator>();
       
         if (uLink.Network.isClient)
            StartCoroutine(AssignRandoms());
    }

    public IEnumerator AssignRandoms()
    {
        while (true)
        {
            if (!_animator.enabled)
            {
                yield return _slowYield;
            }
            else
            {
                if (Random.value > 0.5f)
                    _animator.SetTrigger("RandomTail");

                if (Random.value > 0.4f)
                    _animator.SetTrigger("RandomEye");

                // Flooring a draw between 0 and 2.2 gives 0 or 1, and gives 2 only for draws from
                // 2 up.
                _animator.SetInteger("RandomHead", Mathf.FloorToInt(Random.Range(0, 2.2f)));

                yield return _yeildAmount;
            }
        }
    }

    public void OnDestroy()
    {

    }
}
