/*
 * Rolls a ball along spline tracks and handles landing, hops, boosting, scoring and falling. Each
 * physics step casts a sphere down onto the "spline" layer to decide whether the ball is grounded,
 * then sets the rigidbody velocity directly from rotationAngle, forwardSpeed and difficultyScale;
 * gravity is disabled. Landing after a long airborne stretch counts as a skip and may realign the
 * heading through a DOTween hop, during which velocity is held at zero. Glass and perfect-zone
 * hits are set by the physics callbacks and scored a few physics steps later. Falling too long
 * fills GameManager's deathPercent and calls Kill, and ValidateAndMoveToLastSafeLocation puts the
 * ball back on track, paused until StartGame runs.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Dreamteck.Splines;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Heading in degrees around world up, where 0 moves along +Z and increasing values turn right.
    /// It is wrapped with % 360 at the end of each FixedUpdate, which keeps the sign, so values
    /// such as -30 can occur.
    /// </summary>
    public float rotationAngle;
    /// <summary>
    /// The visible ball. It is moved onto this transform in Update and FixedUpdate, and spun
    /// through its localRotation to show rolling.
    /// </summary>
    public GameObject playerSphere;

    private Rigidbody rb;

    /// <summary>
    /// Degrees added per physics step while a turn input is held, multiplied by difficultyScale.
    /// </summary>
    private float turnSpeed = 1.85f;
    private float forwardSpeed = 18f;

    /// <summary>
    /// Time.time of the last ground contact or hop end. Airborne time for the death timer is
    /// measured from this value.
    /// </summary>
    private float fallOffTime = 0;
    /// <summary>
    /// Scaled airborne seconds before Kill. The easier-skips test sets it to 5.5.
    /// </summary>
    private float timeToDeath = 5;
    private bool isAlive;

    public ParticleSystem perfectParticles;
    public GameObject debugObj;

    public ParticleSystem leftSkid;
    public ParticleSystem rightSkid;
    public ParticleSystem landingSparks;
    public ParticleSystem flyingSparks;

    public GameObject fakeShadow;

    /// <summary>
    /// Multiplier for forward speed, turning, downward speed, spin and the fall timer. It starts at
    /// 0.9, 1 or 1.12 depending on the A/B test and grows each live physics step until it reaches
    /// 2; at +0.0001 per step, going from 1 to 2 takes 10,000 steps.
    /// </summary>
    private float difficultyScale = 1f;

    public ParticleSystem perfectHitParticles;
    public RingAnimate boostRing;
    /// <summary>
    /// Points to the most recently started PlayerController. RingAnimate reads it to follow the
    /// ball.
    /// </summary>
    public static PlayerController instance;

    /// <summary>
    /// Set by the collision callbacks and cleared in FixedUpdate once the glass hit has been
    /// scored.
    /// </summary>
    public bool hitPerfect;
    public bool hitGlass;

    /// <summary>
    /// Checkpoint number of the last glass hit. It is the score value when TestingScoring is off.
    /// </summary>
    private int hitCheckpointNum = 0;

    /// <summary>
    /// Counts physics steps after a glass hit. Scoring runs once this exceeds 2, so it happens on
    /// the fourth step after the hit, which gives a perfect-zone trigger time to set hitPerfect
    /// first.
    /// </summary>
    private int hitFrames = 0;

    /// <summary>
    /// True while the ball sits close above a track. LateUpdate then puts the shadow just behind
    /// the ball instead of below it.
    /// </summary>
    private bool shadowMinSnapRange;

    /// <summary>
    /// The ball's Y at the last skip landing. The fall timer only advances while the ball is below
    /// this height, so rising in a hop does not count as falling.
    /// </summary>
    private float lowestYAfterSkip;

    public SplineComputer lastTouchedSpline;

    private bool isBoosting;

    private List<Vector3> boostPoints;

    /// <summary>
    /// Ball position at the latest grounded step; ValidateAndMoveToLastSafeLocation searches for
    /// track below it.
    /// </summary>
    private Vector3 lastTouchLocation;

    private bool shouldVibrate = true;

    /// <summary>
    /// Counts airborne steps taken below lowestYAfterSkip, and is reset to 0 on ground. More than
    /// 10 at touchdown counts as a skip and more than 40 starts flying sparks. HopOnBegin sets it
    /// to -20, so after a hop the ball needs 20 extra steps before a landing counts.
    /// </summary>
    private int airborneSteps = 0;

    private bool isHopping = false;

    /// <summary>
    /// Set when a collider tagged "perfectzone" is struck. While not hopping, that contact counts
    /// as ground even if the short sphere cast misses, and cachedColl supplies the contact point
    /// for the landing heading.
    /// </summary>
    private bool detectedCollision = false;

    private Collision cachedColl;

    /// <summary>
    /// Stays false until the long sphere cast first finds track, so movement does not start before
    /// any track exists below the ball.
    /// </summary>
    private bool doesWorldExistYet = false;

    private Vector3 restartLocation;

    /// <summary>
    /// While true, FixedUpdate pins the ball to restartLocation and difficultyScale does not grow.
    /// StartGame clears it.
    /// </summary>
    private bool restartPaused;

    /// <summary>
    /// 0 means no turn, 1 a left turn and 2 a right turn, as set by the last input read in
    /// FixedUpdate.
    /// </summary>
    public static int MovementCode = 0;

    /// <summary>
    /// difficultyScale as it was before the last restart, so the scale can climb back faster toward
    /// it.
    /// </summary>
    private float oldSpeed = 1f;


    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // Gravity stays off because FixedUpdate writes the vertical velocity itself each step.
        rb.useGravity = false;
        instance = this;
        playerSphere.transform.position = transform.position;

        if(ABTestManager.TestingEasy)
        {
            difficultyScale = 0.9f;
        }else if(ABTestManager.TestingHard)
        {
            difficultyScale = 1.12f;
        }

        if(ABTestManager.TestingEasierSkips)
        {
            timeToDeath = 5.5f;
        }

        
    }

    /// <summary>
    /// Starts or resumes a run. Resetting fallOffTime keeps time spent paused or in menus from
    /// counting as falling.
    /// </summary>
    public void StartGame()
    {
        isAlive = true;
        fallOffTime = Time.time;
        restartPaused = false;
        shouldVibrate = DataManager.HapticOn() && HapticManager.IsHapticSupported();
    }

    void Update()
    {
        playerSphere.transform.position = transform.position;
    }

    void LateUpdate()
    {
        // Only the direction of v is used, after normalizing, so the shadow is placed 0.3 units
        // behind the ball along its heading whatever the speed.
        Vector3 v = Quaternion.AngleAxis(rotationAngle, Vector3.up) * Vector3.forward * (difficultyScale) * forwardSpeed;
        if (shadowMinSnapRange)
        {
            fakeShadow.transform.position = transform.position - v.normalized * 0.3f;
        }

    }

    public void UpdateSkin()
    {
        playerSphere.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", ChallengeManager.GetCurrentBall().GetTexture("_MainTex"));
    }

    /// <summary>
    /// The isAlive guard makes MakeGameOver run only once per run.
    /// </summary>
    void Kill()
    {
        if (!isAlive)
            return;
        isAlive = false;
        GameManager.instance.MakeGameOver();
        print("kill");
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.other.tag == "BreakableGlass")
        {
            CameraController.instance.HitShake();
            // Scoring for this glass is deferred to FixedUpdate through hitGlass. Hiding the child
            // renderers makes the glass look broken.
            hitCheckpointNum = collision.gameObject.GetComponent<Checkpoint>().number;
            hitGlass = true;
            foreach (MeshRenderer p in collision.gameObject.transform.GetComponentsInChildren<MeshRenderer>())
            {
                p.enabled = false;
            }
        }else if(collision.other.tag == "perfectzone")
        {
            // The collision is kept so FixedUpdate can treat it as ground and take the heading
            // from its first contact.
            detectedCollision = true;
            cachedColl = collision;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "perfectzone")
        {
            hitPerfect = true;
            // Destroying the zone means each perfect zone can set hitPerfect only once.
            Destroy(other.gameObject);

        }
        if (other.tag == "Currency")
        {
            Destroy(other);
            other.GetComponent<CurrencySpin>().PickupAnimate();
            GameManager.instance.AddCurrencyPickup(1);
        }
    }

    void HopOnBegin()
    {
        // While isHopping is true, FixedUpdate sets velocity to zero so the DOTween moves alone
        // position the ball.
        isHopping = true;
        airborneSteps = -20;


    }

    void HopOnEnd()
    {
        isHopping = false;
        // Restarting the fall clock here means the hop's duration does not count toward the death
        // timer.
        fallOffTime = Time.time;
        
    }

    void FixedUpdate()
    {
        
        RaycastHit info;
        // A long cast of up to 5 units places the shadow below the ball. Its distance decides snap
        // range: under 0.6 normally, or under 0.7 while boosting.
        if (Physics.SphereCast(transform.position, 0.5f, Vector3.down, out info, 5, LayerMask.GetMask("spline")))
        {
            
            fakeShadow.transform.position = transform.position - Vector3.up * (info.distance-0.4f);
            if ((info.distance < 0.6f && !isBoosting)||(info.distance < 0.7f && isBoosting))
            {
                shadowMinSnapRange = true;
            }
            else{
                shadowMinSnapRange = false;
            }
                doesWorldExistYet = true;
        }else{
            shadowMinSnapRange = false;
        }

        if(restartPaused){
            // Holds the ball still after a restart until StartGame clears restartPaused.
            transform.position = restartLocation;
        }


        // Downward speed defaults to -10 scaled. The grounded branch replaces it with -2 and the
        // airborne branch with -20.
        float yForce = -10 * difficultyScale;
        if (isAlive && doesWorldExistYet && !isBoosting)
        {
            float actualSpeed = Mathf.Max(forwardSpeed * difficultyScale, GameManager.instance.baseSpeedIncrease);
            // The horizontal velocity is forwardSpeed times difficultyScale along the heading; for
            // example, an angle of 90 and a scale of 1 give (18, 0, 0).
            Vector3 dir = Quaternion.AngleAxis(rotationAngle, Vector3.up) * Vector3.forward * (difficultyScale) * forwardSpeed;
            
            // The ball is grounded if a short 0.6-unit cast hits track, or if a perfect-zone
            // collision was cached and the ball is not hopping.
            if (Physics.SphereCast(transform.position, 0.5f, Vector3.down, out info, 0.6f, LayerMask.GetMask("spline")) ||(detectedCollision && !isHopping))
            {
                ParticleSystem.EmissionModule emission = flyingSparks.emission;
                emission.rateOverTime = 0;
                lastTouchLocation = transform.position;
                CameraController.instance.SetShake(false);
                // Touching down after more than 10 counted airborne steps is a skip. It triggers
                // sparks, challenge and fever points, a heading realignment and a possible bonus.
                if(airborneSteps > 10){
                    CameraController.instance.SetShake(false);
                    float endAngle = rotationAngle;
                    landingSparks.Emit(30);
                    ChallengeManager.Skipped();
                     FeverManager.Instance.IncPoints(1);
                    boostPoints = new List<Vector3>();
                    if(Physics.SphereCast(transform.position, 0.5f, Vector3.down, out info, 0.6f, LayerMask.GetMask("spline")))
                    {
                        lastTouchedSpline = info.collider.gameObject.GetComponent<SplineComputer>();
                    }
                    
                    if(shouldVibrate)
                    {
                        iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactLight);
                    }


                    if (Physics.SphereCast(transform.position, 0.5f, Vector3.down, out info, 0.6f, LayerMask.GetMask("spline")))
                    {
                        SplineComputer spline = info.collider.gameObject.GetComponent<SplineComputer>();
                        // The projection gives the spline percent p at the hit point. Near the
                        // spline's end (p > 0.994) there is no point ahead to aim at, so the yaw
                        // of the hit normal is used; otherwise the yaw of the chord from p to
                        // p+0.006 is used.
                        double p = spline.Project(info.point, 3, 0, 1);
                        if(p > 0.994){
                            endAngle = Quaternion.LookRotation(info.normal).eulerAngles.y;
                        }else{
                            endAngle = Quaternion.LookRotation(spline.EvaluatePosition(p+0.006) - spline.EvaluatePosition(p)).eulerAngles.y;
                        }

                    }else{
                         // The fallback for a perfect-zone landing without a cast hit does the
                         // same, with a 0.997 cutoff and a 0.003 step.
                         SplineComputer spline = cachedColl.collider.gameObject.GetComponent<SplineComputer>();
                        double p = spline.Project(cachedColl.contacts[0].point, 3, 0, 1);
                        if(p > 0.997)
                        {
                          endAngle = Quaternion.LookRotation(cachedColl.contacts[0].normal).eulerAngles.y;
                        }else{
                            endAngle = Quaternion.LookRotation(spline.EvaluatePosition(p+0.003) - spline.EvaluatePosition(p)).eulerAngles.y;
                        }
                    }

                        // This brings the needed turn into -180..180, keeping in mind that % keeps
                        // the sign. For example, end 10 and current 350 give -340, which becomes
                        // 20.
                        float endMinusStart = endAngle - rotationAngle;
                        endMinusStart = endMinusStart % 360;
                        if (endMinusStart > 180)
                        {
                            endMinusStart -= 360;
                        }
                        else if (endMinusStart < -180)
                        {
                            endMinusStart += 360;
                        }
                            // A turn larger than 60 degrees is made with a hop. A smaller one
                            // leaves the heading as it is unless the ball is boosting.
                            if (Mathf.Abs(endMinusStart) > 60)
                            {
                                HopOnBegin();
                                // Both angles are put into 0..360, and if they are more than 180
                                // apart, the larger one is lowered by 360 so the tween takes the
                                // short way. For example, current 350 and end 20 become -10 and
                                // 20, a 30 degree turn.
                                rotationAngle += 360;
                                rotationAngle = rotationAngle % 360;
                                endAngle += 360;
                                endAngle = endAngle % 360;
                                if (Mathf.Abs(endAngle - rotationAngle) > 180)
                                {
                                    if (endAngle > rotationAngle)
                                    {
                                        endAngle -= 360;
                                    }
                                    else
                                    {
                                        rotationAngle -= 360;
                                    }
                                }
                                if (!isBoosting)
                                {
                                    // Over 0.5 s the heading tweens while the ball rises 2 units.
                                    // The hop ends on completion.
                                    DOTween.To(() => rotationAngle, x => rotationAngle = x, endAngle, 0.5f).OnComplete(delegate{ HopOnEnd(); });
                                    transform.DOMove(transform.position + Vector3.up * 2, 0.5f).SetEase(Ease.OutCubic);
                                }else{
                                // While boosting, the ball aims at the next point from
                                // SplineController rather than at the spline tangent. After rising
                                // it pulses the boost ring, drops 1.5 units in 0.375 s, then ends
                                // the hop and notifies FeverManager.
                                Vector3 toNextPoint = (SplineController.GetNextPoint(transform.position)- rb.position);
                                toNextPoint = new Vector3(toNextPoint.x, 0, toNextPoint.z).normalized * forwardSpeed * 2;

                                float tAngle;
                                tAngle = Quaternion.LookRotation(toNextPoint, Vector3.up).eulerAngles.y;
                                tAngle = tAngle + 360;
                                tAngle = tAngle % 360;
                                if (Mathf.Abs(tAngle - rotationAngle) > 180)
                                {
                                    if (tAngle > rotationAngle)
                                    {
                                        tAngle -= 360;
                                    }
                                    else
                                    {
                                        rotationAngle -= 360;
                                    }
                                }
                                DOTween.To(() => rotationAngle, x => rotationAngle = x, tAngle, 0.5f);
                                transform.DOMove(transform.position + Vector3.up * 2, 0.5f).SetEase(Ease.OutCubic).OnComplete(delegate { 
                                    AnimateBoostRings(); 
                                    transform.DOMove(transform.position + -Vector3.up *1.5f, 0.375f).OnComplete(delegate { 
                                        HopOnEnd(); 
                                        FeverManager.Instance.SetAnimationComplete(); }); 
                                });

                            }

                        }else if(isBoosting)
                        {

                            Vector3 toNextPoint = (SplineController.GetNextPoint(transform.position)- rb.position);
                            toNextPoint = new Vector3(toNextPoint.x, 0, toNextPoint.z).normalized * forwardSpeed * 2;
                            
                            // Even a small turn while boosting gets the same rise, ring pulse and
                            // drop sequence toward the next point.
                            HopOnBegin();
                            rotationAngle += 360;
                            rotationAngle = rotationAngle % 360;
                            endAngle += 360;
                            endAngle = endAngle % 360;
                            if (Mathf.Abs(endAngle - rotationAngle) > 180)
                            {
                                if (endAngle > rotationAngle)
                                {
                                    endAngle -= 360;
                                }
                                else
                                {
                                    rotationAngle -= 360;
                                }
                            }


                            float tAngle;
                            tAngle = Quaternion.LookRotation(toNextPoint, Vector3.up).eulerAngles.y;
                            tAngle = tAngle + 360;
                            tAngle = tAngle % 360;
                            if (Mathf.Abs(tAngle - rotationAngle) > 180)
                            {
                                if (tAngle > rotationAngle)
                                {
                                    tAngle -= 360;
                                }
                                else
                                {
                                    rotationAngle -= 360;
                                }
                            }
                            DOTween.To(() => rotationAngle, x => rotationAngle = x, tAngle, 0.5f);
                            transform.DOMove(transform.position + Vector3.up * 2, 0.5f).SetEase(Ease.OutCubic).OnComplete(delegate { 
                                    AnimateBoostRings(); 
                                    transform.DOMove(transform.position + -Vector3.up *1.5f, 0.375f).OnComplete(delegate { 
                                        HopOnEnd(); 
                                        FeverManager.Instance.SetAnimationComplete(); }); 
                                });

                           
                        }
                    
                    

                    

                    // The tweens have not moved the ball yet in this step, so this records the
                    // landing height.
                    lowestYAfterSkip = transform.position.y;

                    // deathPercent still holds the fall fraction here, and it is reset only
                    // afterwards. For example, 0.45 gives a bonus of 2, and anything below 0.2
                    // gives no bonus.
                    int bonusPercent = Mathf.FloorToInt(GameManager.instance.deathPercent * 5);

                    if (bonusPercent >= 1)
                    {
                        GameManager.instance.SkipBonus(bonusPercent);
                    }
                }

                detectedCollision = false;
                airborneSteps = 0;
                if(info.distance > 0){
                // Moves the ball down so that it sits 0.3 units closer to the track than the last
                // cast distance. This runs only when that distance is positive.
                transform.position += Vector3.down * (info.distance - 0.3f);
                }
                fallOffTime = Time.time;
                GameManager.instance.deathPercent = 0;

                if (ABTestManager.TestingFallingPlatforms)
                {
                    yForce = -2 * difficultyScale;
                }else
                {
                    yForce = -2f;
                }
                // A ray from 0.4 units to the ball's left that finds nothing below means the ball
                // is riding the track's edge. Each edge emits skid particles and adds grind time
                // on its own, so a step can count twice.
                if (!isHopping && !Physics.Raycast(transform.position + Quaternion.AngleAxis(rotationAngle - 90, Vector3.up) * Vector3.forward * 0.4f, Vector3.down))
                    {
                leftSkid.Emit(4);
                ChallengeManager.GrindDistance(Time.fixedDeltaTime);
                }
                if (!isHopping && !Physics.Raycast(transform.position + Quaternion.AngleAxis(rotationAngle + 90, Vector3.up) * Vector3.forward * 0.4f, Vector3.down))
                    {
                rightSkid.Emit(4);
                ChallengeManager.GrindDistance(Time.fixedDeltaTime);
                }

            }else if(!isHopping)
            {

                if (ABTestManager.TestingFallingPlatforms)
                {
                    yForce = -20 * difficultyScale;
                }else
                {
                    yForce = -20;
                }

                // Fall time is real time since fallOffTime multiplied by difficultyScale. For
                // example, 2.5 s at scale 1.2 gives 3, which is a deathPercent of 0.6 when
                // timeToDeath is 5. The camera shakes from 1.25 and the game ends at timeToDeath.
                if(transform.position.y < lowestYAfterSkip){
                airborneSteps++;
                
                float time = (Time.time - fallOffTime) * difficultyScale;
                GameManager.instance.deathPercent = time / timeToDeath;
                if (time >= 1.25f)
                {
                    //start shake
                    CameraController.instance.SetShake(true);
                    
                }
                if (time >= timeToDeath)
                {
                    Kill();
                }
                }
                if(airborneSteps > 40 && !restartPaused && !isBoosting)
                {
                    ParticleSystem.EmissionModule emission = flyingSparks.emission;
                    // The spark rate grows by one per step past 40: step 41 gives 1, and it is
                    // capped at 120 from step 160 on.
                    emission.rateOverTime = Mathf.Min(airborneSteps - 40, 120);
                }
            }

            if (!isHopping)
            {
                rb.velocity = new Vector3(dir.x, yForce, dir.z);
                if(airborneSteps == 0)
                {
                // The sphere spins about the horizontal axis perpendicular to the heading, by 15
                // degrees per step on ground and 5 in the air.
                playerSphere.transform.localRotation = Quaternion.AngleAxis(-15 * difficultyScale, Vector3.Cross(dir, Vector3.up)) * playerSphere.transform.localRotation;
                ChallengeManager.RollDistance(Time.fixedDeltaTime * difficultyScale);
                }else{
                playerSphere.transform.localRotation = Quaternion.AngleAxis(-5 * difficultyScale, Vector3.Cross(dir, Vector3.up)) * playerSphere.transform.localRotation;
                }
            }
            else
            {
                rb.velocity = Vector3.zero;
            }

            if (Input.GetMouseButton(0))
            {
                // A touch on the left half of the screen turns left. Arrow keys are read
                // afterwards, so one step can turn twice, and the keys' MovementCode wins.
                if (Input.mousePosition.x < Screen.width / 2)
                {
                    rotationAngle -= turnSpeed * difficultyScale;
                    MovementCode = 1;
                }
                else
                {
                    rotationAngle += turnSpeed * difficultyScale;
                    MovementCode = 2;
                }
            }else
            {
                MovementCode = 0;
            }

            if(Input.GetKey(KeyCode.LeftArrow))
            {
                rotationAngle -= turnSpeed * difficultyScale;
                MovementCode = 1;
            }else if(Input.GetKey(KeyCode.RightArrow))
            {
                rotationAngle += turnSpeed * difficultyScale;
                MovementCode = 2;
            }

            // Deferred glass scoring. Under TestingScoring each glass is worth 1 and a perfect hit
            // is flagged; otherwise the checkpoint number is scored.
            if(hitGlass == true && hitFrames > 2)
            {
                if (ABTestManager.TestingScoring)
                {
                    if(hitPerfect)
                    {
                        GameManager.instance.SetScore(1, true);
                        
                        for (int i = 0; i<GameManager.instance.GetCombo(); i++)
                        {
                        }
                    }else
                    {
                        GameManager.instance.SetScore(1, false);
                    }
                }else
                {
                    GameManager.instance.SetScore(hitCheckpointNum, false);
                    if(shouldVibrate)
                    {
                        iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactLight);
                    }
                }
                    
                
                

                ChallengeManager.GlassHit(hitCheckpointNum);
                hitGlass = false;
                hitPerfect = false;
                hitFrames = 0;
            }else if(hitGlass == true)
            {
                hitFrames++;
            }
        }
        // Boost steering replaces the normal movement block, which is skipped while boosting.
        // Velocity is twice forwardSpeed toward the next point, not scaled by difficultyScale,
        // with -4 vertical on track and -20 otherwise, and the heading follows the velocity.
        if (isBoosting && isAlive && !isHopping && lastTouchedSpline != null)
        {

            ParticleSystem.EmissionModule emission = flyingSparks.emission;
            emission.rateOverTime = 120;

            RaycastHit info2;
            bool hit2 =  Physics.SphereCast(transform.position, 0.5f, Vector3.down, out info2, 0.6f, LayerMask.GetMask("spline"));
            if (hit2)
            {
                Debug.DrawRay(transform.position, Vector3.down * (info2.distance - 0.3f));
                transform.position += Vector3.down * (info2.distance - 0.3f);
            }
              
            Vector3 toNextPoint = (SplineController.GetNextPoint(transform.position)- rb.position);
            toNextPoint = new Vector3(toNextPoint.x, 0, toNextPoint.z).normalized * forwardSpeed * 2;
            float ySpeed = -20;
            if (hit2)
            {
                ySpeed = -4;
            }
            rb.velocity = new Vector3(toNextPoint.x, ySpeed, toNextPoint.z);
            rotationAngle = Quaternion.LookRotation(rb.velocity, Vector3.up).eulerAngles.y;

            if (hitGlass == true && hitFrames > 2)
            {
               if (ABTestManager.TestingScoring)
                {
                    if(hitPerfect)
                    {
                        GameManager.instance.SetScore(1, true);
                        
                        for (int i = 0; i<GameManager.instance.GetCombo(); i++)
                        {
                        }
                    }else
                    {
                        GameManager.instance.SetScore(1, false);
                    }
                }else
                {
                    GameManager.instance.SetScore(hitCheckpointNum, false);
                    if(shouldVibrate)
                    {
                        iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactLight);
                    }
                }
                    
                
                

                ChallengeManager.GlassHit(hitCheckpointNum);
                hitGlass = false;
                hitPerfect = false;
                hitFrames = 0;
            }
            else if (hitGlass == true)
            {
                hitFrames++;
            }
            // Resetting the fall state every boost step means boosting can never trigger Kill.
            fallOffTime = Time.time;
            GameManager.instance.deathPercent = 0;
            airborneSteps = 0;

        }


        rotationAngle = rotationAngle % 360;
        if (isAlive && !restartPaused)
        {
            if (difficultyScale < 2f)
            {
                if(ABTestManager.TestingHard)
                {
                    difficultyScale += 0.00012f;
                }else
                {
                    difficultyScale += 0.0001f;
                }
                // After a restart that cut a scale above 1.1, growth becomes 0.0004 per step until
                // the old value is reached. For example, going from 1 back to 1.5 takes 1250
                // steps.
                if(oldSpeed > 1.1f && difficultyScale < oldSpeed)
                {
                    difficultyScale += 0.0003f;
                }
                
            }
        }
            playerSphere.transform.position = transform.position;
    }

    void AnimateBoostRings()
    {
        boostRing.Animate();
    }

    /// <summary>
    /// Leaving boost plays a 2-unit rise over 0.5 s with the sparks stopped, and ends in HopOnEnd.
    /// </summary>
    public void SetBoost(bool boost)
    {
        isBoosting = boost;

        if(!boost)
        {
            HopOnBegin();
            ParticleSystem.EmissionModule emission = flyingSparks.emission;
            emission.rateOverTime = 0;
                    transform.DOMove(transform.position + Vector3.up * 2, 0.5f).SetEase(Ease.OutCubic).OnComplete(delegate { HopOnEnd(); });
        }
    }

    public bool ValidateAndMoveToLastSafeLocation()
    {
        RaycastHit info;
        // The cast starts 1 unit above the last touch point and searches 5 units down for track.
        bool hit = Physics.SphereCast(lastTouchLocation + Vector3.up, 0.5f, Vector3.down, out info, 5, LayerMask.GetMask("spline"));

        if (hit)
        {
            SplineComputer spline = info.collider.gameObject.GetComponent<SplineComputer>();
            double p = spline.Project(info.point, 3, 0, 1);


            // The heading comes from the normal near the spline's end (p > 0.969), otherwise from
            // the chord from p to p+0.03.
            if (p > 0.969)
            {
                rotationAngle = Quaternion.LookRotation(info.normal).eulerAngles.y;
            }
            else
            {
                rotationAngle = Quaternion.LookRotation(spline.EvaluatePosition(p + 0.03) - spline.EvaluatePosition(p)).eulerAngles.y;
            }



            rb.velocity = Vector3.zero;
            rb.useGravity = false;
            // The ball is placed 4 units above the projected spline point and pinned there by
            // restartPaused until StartGame.
            restartLocation = spline.EvaluatePosition(p) + Vector3.up * 4;
            transform.position = restartLocation;

            restartPaused = true;
            ParticleSystem.EmissionModule emission = flyingSparks.emission;
            emission.rateOverTime = 0;

            // The speed scale drops to 1, and oldSpeed keeps the previous value for the catch-up
            // growth in FixedUpdate.
            oldSpeed = difficultyScale;
            difficultyScale = 1;
            print(difficultyScale + " new speed scalar");
            

            

            return true;

        }
        else
        {
            print("FAILED TO REPLACE PLAYER");
            // Returns false without moving the ball when no track lies below the last touch point.
            return false;
        }


    }
}
