/*
 * A physics nut that freezes its rigidbody while the game is paused or a tutorial runs, and later
 * restores its saved position and velocity. It can start on a spline, kinematic, until a ball
 * knocks it off. During the end game it flags itself stuck after long contact with moving objects.
 * Touching the extra ball or the finish collects it, and it scores 1000 half a second later before
 * removing itself.
 */
using LevelSerializer;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class GoldenNutPeg : PegBase, ITeleportabel, ICollectible {
    public bool OnSpline = false;

    public bool IsCollected { get; private set; }
    public bool IsMoving {
        get {
            // Counts as moving only above 1.5 units per second.
            return rigidbody != null && rigidbody.velocity.magnitude > 1.5f;
        }
    }
    public bool IsStuck { get; set; }
    public bool EndGame { get; set; }
    public bool IsGhostPeg { get; set; }
    public Vector3 savedPosition { get; set; }

    private Vector3 savedVelocity;
    private Vector3 savedAngularVelocity;
    private float firstTimer = 1f;
    private float secondTimer = 0.25f;
    private float nutTimeOut;
    private static readonly HashSet<PegType> changeablePegs;
    private Vector3 oldPosition;

    static GoldenNutPeg() {
        changeablePegs = new HashSet<PegType>() {
            PegType.NORMAL,
            PegType.UNBREAKABLE,
            PegType.BIGUNBREAKABLE,
            PegType.VINE,
        };
    } 

    private void Update() {

        if(GameStateContainer.currentState == GameState.PAUSED || GameStateContainer.currentState == GameState.TUTORIAL_RUNNING) {
            // Only a non-kinematic nut is paused. The saved state of a spline or ghost-held nut,
            // which is already kinematic, is left as it is.
            if(!rigidbody.isKinematic) {
                PausePeg();
            }

            return;
        }

        // Spline nuts and nuts held in a ghost stay kinematic; any other kinematic nut has just
        // come out of a pause.
        if(rigidbody.isKinematic && !OnSpline && !IsGhostPeg) {
            ResumePeg();
        }

        if(nutTimeOut > 0) {
            nutTimeOut -= Time.deltaTime;
        }
    }

    protected override void Start() {

        if(OnSpline) {
            // On the spline only the animator moves the nut, so z and rotation are frozen and
            // physics is off.
            rigidbody.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
            rigidbody.isKinematic = true;
            rigidbody.useGravity = false;
        }

        oldPosition = transform.position;

        base.Start();
    }

    public void PausePeg() {
        savedPosition = transform.position;
        savedVelocity = rigidbody.velocity;
        savedAngularVelocity = rigidbody.angularVelocity;
        rigidbody.useGravity = false;
        rigidbody.isKinematic = true;
    }

    public void ResumePeg() {
        rigidbody.isKinematic = false;
        rigidbody.velocity = savedVelocity;
        transform.position = savedPosition;
        rigidbody.angularVelocity = savedAngularVelocity;
        rigidbody.useGravity = true;
    }

    /// <summary>
    /// Stuck detection: about one second of contact with a spline-animated object, or with a child
    /// of a RotatingObject, drains firstTimer below zero and sets IsStuck. Once contact with such
    /// objects stops, a further 0.25 seconds of contact with other objects restores firstTimer to
    /// 1. Nothing here clears IsStuck.
    /// </summary>
    private void OnCollisionStay(Collision col) {
        if(col == null || col.gameObject == null) {
            return;
        }

        if(EndGame) {

            // touch a moving object?
            if(col.gameObject.GetComponent<SplineAnimator>() || (col.gameObject.transform != null && col.gameObject.transform.parent != null
                && col.gameObject.transform.parent.GetComponent<RotatingObject>())) {
                firstTimer -= Time.fixedDeltaTime;

                // set cooldown even if another peg is hit
                secondTimer = 0.25f;

            } else if(firstTimer < 1) {
                secondTimer -= Time.fixedDeltaTime;

                if(secondTimer < 0) {
                    firstTimer = 1f;
                }
            }

            if(firstTimer < 0) {
                IsStuck = true;
            }
        }
    }

    private void OnCollisionEnter(Collision col) {
        if(col.collider.tag == "ExtraBall") {
            GameObject bonusEffect = CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("BonusEnd"),
                transform.position, Quaternion.Euler(270, 180, 180), true);
            // The bonus effect is parented to what the nut touched, so it follows it.
            bonusEffect.transform.parent = col.transform;

            StartCoroutine(AddScoreAndRemovePeg());
        }

        if(col.collider.tag == "Finish") {
            ReachedEnd();
        }
    }

    private void ReachedEnd() {
        GameObject p1 = CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("BonusEnd"),
            transform.position + new Vector3(0, 5, 0), Quaternion.Euler(270, 180, 180), true);
        AudioManager.Instance.PlaySound("Star Hit Counter");
        StartCoroutine(AddScoreAndRemovePeg());
    }

    private IEnumerator AddScoreAndRemovePeg() {
        IsCollected = true;
        destructible = true;
        // The position is taken before the wait, so the score pops up where the nut was collected.
        Vector3 pos = transform.position;
        yield return new WaitForSeconds(0.5f);
        LevelData.MainHUD.AddScore(1000, pos + new Vector3(-2, 12, 0), true, false);
        RemovePeg();
    }

    public override int GotHit(GameObject hitBy, int damage) {

        // A ball knocks the nut off its spline. The animator is removed and physics turns on, with
        // z and the x/y rotations frozen, so it stays on the board plane and only spins around z.
        if(hitBy.tag == "Ball" && OnSpline) {
            SplineAnimator animator = gameObject.GetComponent<SplineAnimator>();
            DestroyObject(animator);
            rigidbody.isKinematic = false;
            rigidbody.useGravity = true;
            rigidbody.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
            OnSpline = false;
        }

        return base.GotHit(hitBy, damage);
    }

    public override void RemovePeg() {
        // Counts the nut toward the HUD's added peg bonus before it is destroyed.
        LevelData.MainHUD.addedPegCountBonus++;
        isDestroyed = true;

        // The objectives text is refreshed only when this peg counts toward the level goal.
        if(isRequired || LevelData.MainHUD.mapSettings.Goal == LevelGoals.ClearAllPegs) {
            LevelData.MainHUD.UpdateObjectivesText();
        }
        DestroyObject(this.gameObject);
    }

    public void SpecialCombo() {
        StartCoroutine(StartCombo());
    }

    public void Teleport(Vector3 newPosition) {
        transform.position = newPosition;
    }
}
