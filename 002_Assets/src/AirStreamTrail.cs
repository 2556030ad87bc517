/*
 * Moves one trail effect from its start point along or against its local right axis with a small
 * vertical sine bob, and destroys it ten seconds after it starts moving. AirStream creates it and
 * calls InitForwords or InitBackwords; until then Update does nothing.
 */
using System.Collections;
using UnityEngine;

public class AirStreamTrail : MonoBehaviour
{
    public float MaxSpeed;
    
    private float elapsedTime;
    private Transform startPoint;
    /// <summary>
    /// Squared distance limit, compared with the squared distance from startPoint; past it the
    /// trail stops moving and waits to be destroyed.
    /// </summary>
    private float endPoint;
    private bool BlowingBackwords = false;
    private bool effectOff = true;
    

    public void Update()
    {
        if (effectOff)
            return;

        if ((transform.position - startPoint.position).sqrMagnitude <= endPoint && !BlowingBackwords) {
            transform.position += transform.right * MaxSpeed * Time.deltaTime;
            transform.position += Vector3.up * Mathf.Sin(elapsedTime * MaxSpeed) * Time.deltaTime;
            // Started again on each moving frame; the first of these coroutines to finish destroys
            // the object.
            StartCoroutine(KillGameObjectWithDelay());
        }
        if ((transform.position - startPoint.position).sqrMagnitude <= endPoint && BlowingBackwords) {
            transform.position -= transform.right * MaxSpeed * Time.deltaTime;
            transform.position += Vector3.up * Mathf.Sin(elapsedTime * MaxSpeed) * Time.deltaTime;
            StartCoroutine(KillGameObjectWithDelay());
        }

        elapsedTime += Time.deltaTime;
    }

    public void InitForwords(Transform startPoint, float endPoint) {
        this.startPoint = startPoint;
        this.endPoint = endPoint;
        
        effectOff = false;
    }

    public void InitBackwords(Transform startPoint, float endPoint) {
        this.startPoint = startPoint;
        this.endPoint = endPoint;
        BlowingBackwords = true;

        effectOff = false;
    }
    
        private IEnumerator KillGameObjectWithDelay()
    {
        yield return new WaitForSeconds(10);
        Destroy(gameObject);
    }

    public void KillGameObject()
    {
        Destroy(gameObject);
    }
}
