/*
 * Plays the jobs that need a test's own steering or state changes inside the test process, through
 * Session and Engine. A skip is checked to fill the fever bar, a one-point fever to start, boost
 * the ball and end with the ball over the road, and several animation scripts to move their
 * objects. Each test starts from Session.NewRound.
 */
using Dreamteck.Splines;
using UnityEngine;
using Xunit;

/// <summary>The jobs that need steering or a test's own call, run inside the test process.</summary>
[Collection("engine")]
public class InProcessJobTests
{
    /// <summary>
    /// The class's "engine" collection is shared with RuleTests, so xUnit runs these tests one
    /// after another on the one engine rather than in parallel.
    /// </summary>
    [Fact]
    public void Skip_LandingAfterAGapCountsASkipAndFillsFever()
    {
        Session.NewRound();
        Session.Click("Tutorial");
        // The drive is bounded by frames but stops on the skip counter, so the asserts can expect
        // exactly one skip, and one skip filling a quarter (0.25) of the fever bar.
        Session.Drive(2500, () => ChallengeManager.SkipsThisRound > 0);
        Assert.Equal(1, ChallengeManager.SkipsThisRound);
        Assert.Equal(0.25f, Session.Find<UnityEngine.UI.Image>("FeverBar").fillAmount);
        // A further 100 frames without the game-over popup show that the landing after the gap
        // kept the round going.
        Session.Drive(100);
        Assert.False(GameManager.instance.gameOverPopup.activeSelf);
    }

    [Fact]
    public void Fever_ASkipFillsItTheBoostFollowsTheRoadAndItEnds()
    {
        Session.NewRound();
        // With a threshold of one point, the first skip is enough to start fever.
        FeverManager.Instance.pointsToFever = 1;
        Color normal = Camera.main.backgroundColor;
        Session.Click("Tutorial");
        // The background colour changing is taken here as fever starting, and it must then be the
        // camera's feverColor.
        Session.Drive(2500, () => Camera.main.backgroundColor != normal);
        Assert.Equal(Camera.main.GetComponent<CameraController>().feverColor, Camera.main.backgroundColor);
        Transform ring = PlayerController.instance.boostRing.transform;
        Session.Drive(60);
        // Within 60 frames of fever the boost ring has grown past a scale of 1.
        Assert.True(ring.localScale.x > 1);
        // Fever must end within 300 frames, with the background back to the colour read before the
        // round began.
        Session.Drive(300, () => Camera.main.backgroundColor == normal);
        Assert.Equal(normal, Camera.main.backgroundColor);
        Vector3 ball = PlayerController.instance.transform.position;
        // A 3-unit ray down onto the "spline" layer checks that the ball came out of the boost
        // above the road.
        Assert.True(Physics.Raycast(ball, Vector3.down, 3, LayerMask.GetMask("spline")), "the boost left the ball off the road");
        Assert.False(GameManager.instance.gameOverPopup.activeSelf);
    }

    [Fact]
    public void AnimationScripts_MoveTheirObjects()
    {
        Session.NewRound();
        Transform spinner = GameManager.instance.StartGameLoadSpinner.transform;
        // The notification is switched on by hand so that its animation runs and can be checked.
        Session.Find<Transform>("SkinNotification").gameObject.SetActive(true);
        Transform shine = Session.Find<Transform>("Shine"), notify = Session.Find<Transform>("SkinNotification");
        GameObject platform = new GameObject("Platform"), targets = new GameObject("Targets"), cubeA = new GameObject("A"), cubeB = new GameObject("B");
        GameObject seq = new GameObject("Sequence"), spline = new GameObject("Spline");
        // Each script gets a bare object of its own, so any movement asserted below comes from
        // that script alone.
        platform.AddComponent<MovingPlatform>();
        targets.AddComponent<RotateTargets>().Invert = true;
        Basics basics = new GameObject("Basics").AddComponent<Basics>();
        basics.cubeA = cubeA.transform;
        basics.cubeB = cubeB.transform;
        new GameObject("Sequences").AddComponent<Sequences>().target = seq.transform;
        SplineComputer computer = spline.AddComponent<SplineComputer>();
        BlankUser blank = spline.AddComponent<BlankUser>();
        Engine.Frames(10);
        // After 10 frames the notification has started to rotate.
        Assert.NotEqual(0f, notify.localEulerAngles.z);
        Engine.Frames(15);
        // After 25 frames in all, the spinner is at full scale and has turned to between 350° and
        // 359°.
        Assert.Equal(1f, spinner.localScale.x, 2);
        Assert.InRange(spinner.localEulerAngles.z, 350f, 359f);
        Assert.InRange(shine.localPosition.x, -400f, -10f);
        Assert.InRange(System.Math.Abs(platform.transform.position.x), 0.5f, 2.5f);
        // With Invert set, the targets are expected at 310° about z after the same 25 frames.
        Assert.Equal(310f, targets.transform.localEulerAngles.z, 1);
        Assert.True(cubeA.transform.position.y > 0.3f && cubeA.transform.position.x < -0.3f);
        // Basics has moved both cubes to the same place, up and to the left of the origin.
        Assert.Equal(cubeA.transform.position, cubeB.transform.position);
        Assert.InRange(seq.transform.position.y, 1f, 2f);
        Engine.Frames(75);
        // 75 frames later the sequence has scaled to 0.2 on y and the notification's rotation is
        // back to zero.
        Assert.Equal(0.2f, seq.transform.localScale.y, 1);
        Assert.Equal(Quaternion.identity.eulerAngles, notify.localEulerAngles);
        computer.SetPoints(new[] { new SplinePoint(Vector3.zero, Vector3.up), new SplinePoint(Vector3.forward * 10, Vector3.up) });
        // The BlankUser on the same object must have picked up that SplineComputer once its points
        // are set.
        Assert.Same(computer, blank.spline);
        // The objects made here are destroyed so that later tests scanning Engine.Objects don't
        // find them.
        foreach (GameObject o in new[] { platform, targets, cubeA, cubeB, seq, spline, basics.gameObject }) Object.Destroy(o);
    }
}
