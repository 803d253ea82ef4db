/*
 * Drives one pooled ball through four states (Static, Moving, Pickup, Intro) and keeps its
 * horizontal speed fixed while it moves. SetState first undoes the old state's collider and layer
 * settings, then applies the new state's settings. Update then steers, spins, times and
 * range-checks the ball each frame. Collision callbacks sort contacts into tile/ball hits and all
 * other hits. Those hits drive the axis nudge, the steer back toward the launch point and
 * destroy-on-impact. Reset must run before launching, because it stores the grid controller that
 * later steps read.
 */
using UnityEngine;
public class BallScript : MonoBehaviour
{
    public enum EState
    {
        Static,
        Moving,
        Pickup,
        Intro
    }

    public enum EBall
    {
        Standard,
        KickAbout,
        EyeEye,
        Ball8,
        Stripey,
        AppleOfMyEye,
        AnyoneForTennis,
        BasketCase,
        Watermelon,
        HotPink,
        Rainbow,
        Fireball,
        Seed,
        Splitter,
        Cannon,
        Through,
        Baseball,
        Brazil,
        Burger,
        Cricket,
        Cupcake,
        Egg,
        Golf,
        Orange,
        Princess,
        Smiler,
        Stars,
        Tomato
    }

    public EBall type = EBall.Standard;
    public AudioClip ballPickupSound = null;
    public AudioClip[] seedExplodeSound = null;
    public float speed = 1.0f;

    /// <summary>
    /// Speed applied to the horizontal velocity on frames with no non-tile contact.
    /// </summary>
    public float speedInAir = 1.0f;				// only used when ball isn't bouncing off anything

    [NamedArray(typeof(EBall))]
    public GameObject[] models = null;
    /// <summary>
    /// Angle in degrees; a wall hit whose horizontal velocity lies within this of the x or z axis
    /// counts toward the axis nudge.
    /// </summary>
    public float axisCorrectionAngle = 1.0f;

    /// <summary>
    /// Consecutive near-axis wall hits allowed before the nudge fires; the nudge fires on the hit
    /// that makes the count exceed this.
    /// </summary>
    public int maxAxisCollisions = 8;

    public bool rollWithMovement = false;
    public bool faceDirection = false;
    public bool destroyOnImpact = false;
    public bool wouldBeAffectedByPaddleGravity = false;
    /// <summary>
    /// Sideways push on an axis nudge, as a fraction of speed.
    /// </summary>
    public float downCorrection = 0.1f;
    public float seedLife = 2.0f;
    public float seedVariance = 0.5f;
    /// <summary>
    /// Seconds without touching a tile or ball before a normal hit steers the ball back toward the
    /// launch position.
    /// </summary>
    public float maxTimeWithoutSpecialCollision = 3.0f;

    // ---VARS---
    public bool leftStartZone { get; private set; }

    GridControllerScript gridController;
    Vector3 lastVelocity;
    bool onGround = false;				// true in OnCollisionStay
    int axisCollisionCount = 0;
    int ballAndTileLayerMask;
    Vector3 lastPosition;
    float life = 0.0f;
    float timeWithoutSpecialCollision = 0.0f;
    Animator animator = null;
    bool convertToNormalBall = false;
    // ---PROPERTIES---
    public GridEntityScript entity { get; private set; }
    public SphereCollider sphere { get; private set; }
    public Rigidbody rBody { get; private set; }
    public EState state { get; private set; }
    public bool isRegularBall { get; private set; }
    public bool ignorePaddle { get; private set; }
    public TrailRenderer trailRenderer { get; private set; }

    void Awake()
    {
        entity = GetComponent<GridEntityScript>();
        sphere = GetComponent<SphereCollider>();
        rBody = GetComponent<Rigidbody>();
        trailRenderer = GetComponentInChildren<TrailRenderer>();

        // Raises the grid cell offset by the world-scaled radius so the ball rests on the cell,
        // e.g. radius 0.5 at scale 2 gives 1 unit up.
        entity.gridCellPositionOffset = Vector3.up * (sphere.radius * transform.localScale.y);
        entity.enableDropping = false;

        // Contacts on these layers count as special hits; contacts on other layers count as ground
        // or wall.
        ballAndTileLayerMask = LayerMask.GetMask("Tile", "Ball");
        animator = GetComponentInChildren<Animator>();
        SetBall(type);
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        //update state
        UpdateState();
    }

    /// <summary>
    /// ExitState runs against the old state before the switch, so a setting from the old state can
    /// be overridden by the new state's case.
    /// </summary>
    public void SetState(EState newState)
    {
        ExitState(newState);

        switch (newState)
        {
            case EState.Static:
                rBody.isKinematic = true;
                leftStartZone = false;
                trailRenderer.enabled = false;
                axisCollisionCount = 0;
                SetExclusiveTrigger("Idle");
                // Static balls are kinematic and ignore collisions; ExitState turns collisions
                // back on when the ball leaves Static.
                rBody.detectCollisions = false;
                break;
            case EState.Moving:
                onGround = true;
                rBody.isKinematic = false;
                trailRenderer.enabled = true;
                // Random start offset staggers Seed lifetimes: with seedLife 2 and variance 0.5, a
                // seed bursts after roughly 1.5 to 2.5 seconds.
                life = RandomExt.Range(-seedVariance, seedVariance, true);
                timeWithoutSpecialCollision = 0.0f;
                SetExclusiveTrigger("Walk");
                // Gives ClampMinLatVelocity a fallback direction if the first frame has no
                // horizontal velocity.
                lastVelocity = Vector3.forward;

                break;
            case EState.Pickup:
                entity.enableDropping = true;
                leftStartZone = true;
                sphere.isTrigger = true;
                gameObject.layer = LayerMask.NameToLayer("Pickup");
                trailRenderer.enabled = false;
                SetExclusiveTrigger("Idle");
                break;
            case EState.Intro:
                rBody.isKinematic = true;
                sphere.enabled = false;
                entity.enableDropping = false;
                leftStartZone = true;
                sphere.isTrigger = true;
                gameObject.layer = LayerMask.NameToLayer("Pickup");
                trailRenderer.enabled = true;
                SetExclusiveTrigger("Walk");
                break;
        }
        state = newState;
    }

    void UpdateState()
    {
        switch (state)
        {
            case EState.Moving:
                ClampMinLatVelocity();

                // The ball counts as out of the start zone once it is more than 0.1 units from the
                // launch point horizontally and its velocity points away from that point (negative
                // dot product).
                if (!leftStartZone)
                {
                    Vector3 v = gridController.launchPosition - transform.localPosition;
                    v.y = 0.0f;

                    if (v.magnitude > 0.1f && Vector3.Dot(rBody.velocity, v) < 0.0f)
                    {
                        leftStartZone = true;
                    }
                }

                UpdateBallRotation();
                CheckPositionValid();
                timeWithoutSpecialCollision += Time.deltaTime;

                life += Time.deltaTime;
                if (type == EBall.Seed && life > seedLife)
                {
                    // The burst effect and sound play only if the pool hands out an object, but
                    // the seed is released either way.
                    GameObject effect = GameSceneScript.instance.gridController.destructionEffectPool.GetFreeObject(false);
                    if (effect)
                    {
                        OneShotEffectScript e = effect.GetComponent<OneShotEffectScript>();
                        e.transform.position = transform.position;
                        e.GetControlledMaterial().SetColor("_Colour", Color.red);
                        e.Play();
                        e.fromPool = GameSceneScript.instance.gridController.destructionEffectPool;

                        SFXControllerScript.instance.PlaySound(seedExplodeSound, 1.0f, false, false);
                    }

                    entity.Release();
                }

                // A Through ball passes the paddle until paddle gravity has acted on it. Once that
                // flag has been seen true and later drops to false, the ball returns to the Ball
                // layer and hits the paddle again.
                if (type == EBall.Through)
                {
                    if (!convertToNormalBall && wouldBeAffectedByPaddleGravity)
                    {
                        convertToNormalBall = true;
                    }
                    else if (convertToNormalBall && !wouldBeAffectedByPaddleGravity && ignorePaddle)
                    {
                        ignorePaddle = false;
                        gameObject.layer = LayerMask.NameToLayer("Ball");
                        convertToNormalBall = false;
                    }
                }

                //moving
                break;
            case EState.Intro:
                UpdateBallRotation();
                break;
        }
    }

    void ExitState(EState newState)
    {
        switch (state)
        {
            case EState.Static:
                rBody.detectCollisions = true;
                break;
            case EState.Pickup:
                entity.enableDropping = false;
                sphere.isTrigger = false;
                gameObject.layer = LayerMask.NameToLayer("Ball");
                break;
        }
    }

    /// <summary>
    /// Both triggers are cleared before one is set, so a trigger queued earlier cannot fire after
    /// this state change.
    /// </summary>
    void SetExclusiveTrigger(string trigger)
    {
        if (animator == null || !animator.isInitialized) { return; }
        animator.ResetTrigger("Idle");
        animator.ResetTrigger("Walk");
        animator.SetTrigger(trigger);
    }

    /// <summary>
    /// Scales the horizontal velocity to exactly speed or speedInAir and keeps the vertical part.
    /// For example, velocity (3,1,4) with speed 2 becomes (1.2,1,1.6). With no horizontal motion,
    /// the last stored direction is reused.
    /// </summary>
    void ClampMinLatVelocity()
    {
        Vector3 v = rBody.velocity;
        v.y = 0.0f;

        v = v.normalized * (onGround ? speed : speedInAir);

        if (v.magnitude <= 0.0f)
        {
            v = lastVelocity;
            v = v.normalized * (onGround ? speed : speedInAir);
        }

        rBody.velocity = new Vector3(v.x, rBody.velocity.y, v.z);

        // A zero result is not stored, so lastVelocity keeps the last direction that was non-zero.
        if (v.magnitude <= 0.0f)
        {
            return;
        }

        lastVelocity = v;
    }

    void UpdateBallRotation()
    {
        // Uses the displacement since the last frame; SetLocalPosition resets lastPosition so a
        // teleport is not read as rolling.
        Vector3 ballVelocity = transform.position - lastPosition;
        lastPosition = transform.position;

        if (rollWithMovement)
        {
            Quaternion ballRotation = Vector3Ext.CalculateRotationForSphereFromMovement(ballVelocity, sphere.radius * transform.lossyScale.x);
            transform.rotation = ballRotation * transform.rotation;
        }

        if (faceDirection && ballVelocity.magnitude > 0.01f)
        {
            transform.rotation = Quaternion.LookRotation(ballVelocity);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Turns the layer index into a one-bit mask so it can be tested against the Tile/Ball
        // mask.
        int collisionLayer = 1 << collision.gameObject.layer;
        if ((collisionLayer & ballAndTileLayerMask) != 0)
        {
            HitSpecialObject(collision);
        }
        else
        {
            onGround = true;
            HitNormalObject(collision);
        }
    }

    void OnCollisionStay(Collision collision)
    {
        int collisionLayer = 1 << collision.gameObject.layer;
        if ((collisionLayer & ballAndTileLayerMask) == 0)
        {
            onGround = true;
        }
    }

    void LateUpdate()
    {
        // Clears the flag after each frame's updates, so onGround only holds after a frame in
        // which a non-tile contact was reported.
        onGround = false;
    }

    void HitNormalObject(Collision collision)
    {
        CheckForLackOfSpecialCollisions(collision);

        CheckForAxisCorrection(collision);
        if (destroyOnImpact)
        {
            //No bouncing off vertical walls
            if (!(Mathf.Abs(collision.contacts[0].normal.y) > 0.7f))
            {
                entity.Release();
            }
        }
    }


    void HitSpecialObject(Collision collision)
    {
        if (collision != null)
        {
            CheckForAxisCorrection(collision);
        }

        timeWithoutSpecialCollision = 0.0f;
        leftStartZone = true;
        if (destroyOnImpact)
        {
            entity.Release();
        }
    }

    void CheckForLackOfSpecialCollisions(Collision collision)
    {
        if (timeWithoutSpecialCollision < maxTimeWithoutSpecialCollision)
        {
            return;
        }

        Vector3 currentCollisionVelocity = rBody.velocity;

        currentCollisionVelocity.y = 0.0f;

        Vector3 newCollisionVelocity = gridController.launchPosition - transform.position;
        newCollisionVelocity.y = 0.0f;

        // Aims at the launch position while keeping the current horizontal speed; RotateTowards
        // turns the ball by at most 45 degrees per hit.
        newCollisionVelocity = newCollisionVelocity.normalized * currentCollisionVelocity.magnitude;

        Vector3 result = Vector3.RotateTowards(currentCollisionVelocity, newCollisionVelocity, 45.0f * Mathf.Deg2Rad, 0.0f);
        // Vertical velocity is carried over unchanged.
        result.y = rBody.velocity.y;

        rBody.velocity = result;
    }

    void CheckForAxisCorrection(Collision collision)
    {
        if (Mathf.Abs(collision.contacts[0].normal.y) > 0.7f)
        {
            return; // Don't do axis correction on hitting upwards/braking 
        }
        Vector3 collisionVel = rBody.velocity;
        collisionVel.y = 0.0f;

        // Both angles are folded into 0–90 degrees, so travelling along -x counts the same as
        // travelling along +x.
        float axisXAngle = Vector3.Angle(Vector3.right, collisionVel);
        if (axisXAngle > 90.0f)
        {
            axisXAngle = 180.0f - axisXAngle;
        }

        float axisYAngle = Vector3.Angle(Vector3.forward, collisionVel);

        if (axisYAngle > 90.0f)
        {
            axisYAngle = 180.0f - axisYAngle;
        }

        // For example, with velocity (5,0,0.05) and axisCorrectionAngle 1, the x angle is about
        // 0.57 degrees, so the hit counts. Any hit away from both axes restarts the count.
        if (axisXAngle < axisCorrectionAngle || axisYAngle < axisCorrectionAngle)
        {
            axisCollisionCount++;
        }
        else
        {
            axisCollisionCount = 0;
        }

        if (axisCollisionCount > maxAxisCollisions)
        {
            // When the motion is closer to x, the push is along z in the sign of the current z
            // motion, and the reverse when it is closer to z. The clamp afterwards brings the
            // speed back to normal.
            if (axisXAngle < axisYAngle)
            {
                if (collisionVel.z > 0.0f)
                {
                    rBody.velocity = rBody.velocity + Vector3.forward * (speed * downCorrection);
                }
                else
                {
                    rBody.velocity = rBody.velocity + Vector3.back * (speed * downCorrection);
                }
            }
            else
            {
                if (collisionVel.x > 0.0f)
                {
                    rBody.velocity = rBody.velocity + Vector3.right * (speed * downCorrection);
                }
                else
                {
                    rBody.velocity = rBody.velocity + Vector3.left * (speed * downCorrection);
                }
            }

            ClampMinLatVelocity();
            axisCollisionCount = 0;
        }
    }
    /// <summary>
    /// When another ball touches a pickup, the pickup is launched away from that ball and counted
    /// as collected. Touches in any other state are ignored.
    /// </summary>
    void OnTriggerEnter(Collider collider)
    {
        if (state != EState.Pickup)
        {
            return;
        }

        BallScript ball = collider.gameObject.GetComponent<BallScript>();
        if (ball)
        {
            gridController.CollectedBall();
            Launch(transform.position - collider.transform.position);
            SFXControllerScript.instance.PlaySound(ballPickupSound, 0.5f, false, false);

            // Passing null skips the axis check while still resetting the special-hit timer and
            // marking the start zone as left.
            HitSpecialObject(null);
        }
    }
    void CheckPositionValid()
    {
        // A ball outside the grid's outer bounds is released on the same frame.
        bool validPos = gridController.grid.gridOuterBounds.Contains(transform.position);
        if (!validPos)
        {
            entity.Release();
        }
    }

    public void HitBottomWall()
    {
        // A ball still inside the launch area is not reported or released when it touches the
        // bottom wall.
        if (leftStartZone)
        {
            gridController.BallHitBottomWall(this);
            entity.Release();
        }
    }

    public void MakePickup()
    {
        SetState(EState.Pickup);
        transform.rotation = UnityEngine.Random.rotation;
    }

    public void Launch(Vector3 direction)
    {
        SetState(EState.Moving);

        rBody.angularVelocity = Vector3.zero;
        rBody.velocity = direction.normalized * speed;
    }

    public void Reset(GridControllerScript gridControllerIn, ObjectPoolScript fromPool)
    {
        entity.Reset(gridControllerIn, fromPool);
        trailRenderer.Clear();

        gridController = gridControllerIn;

        wouldBeAffectedByPaddleGravity = false;


        rBody.angularVelocity = Vector3.zero;
        rBody.velocity = Vector3.zero;
        convertToNormalBall = false;
        //Setup state
        transform.rotation = Quaternion.identity;
        gameObject.layer = LayerMask.NameToLayer("Ball");

        // The ball type comes from the scene's current shop item, and the ball is then put into
        // Static.
        SetBall(GameSceneScript.instance.GetBallFromShopItem(GameSceneScript.instance.currentItem));

        SetState(EState.Static);
    }

    public void SetLocalPosition(Vector3 newPosition)
    {
        transform.localPosition = newPosition;
        lastPosition = transform.position;
    }

    public void SetBall(EBall ball)
    {
        type = ball;
        destroyOnImpact = false;
        ignorePaddle = false;

        // Picks the base layer from the current state; the type cases below can then replace it
        // with IgnorePaddle.
        if (state == EState.Pickup || state == EState.Intro)
        {
            gameObject.layer = LayerMask.NameToLayer("Pickup");
        }
        else
        {
            gameObject.layer = LayerMask.NameToLayer("Ball");
        }
        switch (ball)
        {
            case EBall.Seed:
                gameObject.layer = LayerMask.NameToLayer("IgnorePaddle");
                isRegularBall = false;
                ignorePaddle = true;
                break;
            case EBall.Splitter:
                isRegularBall = false;
                break;
            case EBall.Cannon:
                gameObject.layer = LayerMask.NameToLayer("IgnorePaddle");
                isRegularBall = false;
                destroyOnImpact = true;
                ignorePaddle = true;
                break;
            case EBall.Through:
                gameObject.layer = LayerMask.NameToLayer("IgnorePaddle");
                isRegularBall = true;
                ignorePaddle = true;
                break;
            default:
                isRegularBall = true;
                break;
        }

        // Models are indexed by the enum value; only the model matching the type stays active.
        for (int i = 0; i < models.Length; ++i)
        {
            models[i].SetActive(i == (int)ball);
        }
    }
}
