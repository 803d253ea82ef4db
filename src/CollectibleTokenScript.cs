/*
 * Counts a collected token and plays a sound when a ball enters its trigger, then releases the
 * token's grid entity.
 */
using UnityEngine;

public class CollectibleTokenScript : MonoBehaviour
{
    public AudioClip collectSound;
    // ---PROPERTIES---
    public GridEntityScript entity { get; private set; }

    void Awake()
    {
        entity = GetComponent<GridEntityScript>();
    }
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Any object with a BallScript triggers collection, whatever state the ball is in.
    /// </summary>
    void OnTriggerEnter(Collider collider)
    {
        BallScript ball = collider.gameObject.GetComponent<BallScript>();
        if (ball)
        {
            SFXControllerScript.instance.PlaySound(collectSound, 0.5f, false, false);

            GameSceneScript.instance.gridController.CollectedToken();
            entity.Release();
        }
    }
}
