/*
 * Detects device shakes and turns a run of them into a trigger. While visible, each frame low-pass
 * filters the accelerometer and treats a large gap between the raw and filtered readings as a
 * shake. Every throttle-th count fires the syncpoint named by callbackSP and, if shouldReflect is
 * set, relays "shake" through the player entity. After resetTime seconds without a shake, a
 * coroutine returns the count to 1.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;

class SimpleAccelerometer : Module
{
    protected Vector3 lowPassValue = Vector3.zero;

    protected bool shouldBeVisible = false;
    protected string callback;

    protected float accelerometerUpdateInterval;
    protected float lowPassKernelWidthInSeconds;
    protected float shakeDetectionThreshold;
    protected float resetTime;
    public bool shouldReflect;

    protected float lowPassFilterFactor;

    protected Vector3 acceleration;
    protected Vector3 deltaAcceleration;

    protected int throttle;
    private int cntr;
    // the reset that is waiting to return the count to 1
    private Coroutine pendingReset;

    protected override void Initialize(JSONNode module)
    {
        shouldBeVisible = false;
        accelerometerUpdateInterval = 1.0f / 60.0f;
        lowPassKernelWidthInSeconds = 2.0f;
        shakeDetectionThreshold = module["params"]["shakeThreshold"].AsFloat;
        callback = module["params"]["callbackSP"].Value;
        shouldReflect = module["params"]["shouldReflect"].AsBool;
        throttle = module["params"]["throttle"].AsInt;
        resetTime = module["params"]["resetTime"].AsFloat;
        cntr = 1;

        // (1/60)/2 = 1/120, so the filtered value moves about 0.83% of the way toward each new
        // sample per frame.
        lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
        // Squared so it can be compared with sqrMagnitude without a square root; a threshold of 2
        // becomes 4.
        shakeDetectionThreshold *= shakeDetectionThreshold;
        // Seeding with the current reading keeps the first frames from registering as a shake.
        lowPassValue = Input.acceleration;
    }

    public override IEnumerator Execute()
    {
        SetVisible();
        yield return null;
    }

    public override void SetVisible()
    {
        shouldBeVisible = true;
    }
    public override void SetInvisible()
    {
        shouldBeVisible = false;
    }

    void Update()
    {
        if(shouldBeVisible)
        {
            acceleration = Input.acceleration;

            //low-pass filter
            lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);

            // The gap from the slow average is the sudden part of the motion.
            deltaAcceleration = acceleration - lowPassValue;

            //check for shake
            if(deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold)
            {
                cntr++;

                // A new shake cancels the pending reset, so the countdown starts again only after
                // shaking stops.
                if (pendingReset != null)
                {
                    StopCoroutine(pendingReset);
                    pendingReset = null;
                }

                Debug.Log("SHAKE!!! " + cntr + " % " + throttle + "==" + cntr % throttle);
                    
                // The count starts at 1, so with throttle 3 the second shake takes it to 3 and
                // fires. Throttle must be nonzero, since modulo by zero throws.
                if (cntr % throttle == 0)
                {
                    cntr = 1;

                    //trigger linked callback
                    if (callback != string.Empty && callback != null)
                    {
                        int syncpointIndex = GetQList().GetSyncpointIndexByLabel(callback);
                        if (syncpointIndex > -1)
                        {
                            // The syncpoint is enabled before its Execute coroutine is started.
                            GetQList().syncpoints[syncpointIndex].Enable();
                            StartCoroutine(GetQList().syncpoints[syncpointIndex].Execute());
                        }
                        else
                        {
                            Debug.Log(string.Format("No syncpoint with label {0}", callback));
                        }

                    }


                    //reflect to other players
                    if (shouldReflect)
                    {
                        var player = GameObject.Find("PlayerEntity").GetComponent<PlayerNetworkEntity>();
                        player.CmdDatastoreRelayTransaction("shake", "1");
                    }
                }

            } else if (cntr != 1 && pendingReset == null)
            {
                // Scheduled on the first calm frame after a shake; the null check keeps it to one
                // at a time.
                pendingReset = StartCoroutine(ResetCounter());
            }
        }
    }

    IEnumerator ResetCounter()
    {
        yield return new WaitForSeconds(resetTime);
        cntr = 1;
        pendingReset = null;
    }


}
