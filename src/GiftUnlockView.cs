/*
 * Runs the gift unlock screen as one routine. Unlock restarts the routine. The routine shows the
 * closed gift and waits until Update records the first mouse press. It then plays a white flash,
 * swaps the gift for the continue button, replays the coin burst and counts the coin label up to
 * the reward amount. The tapped flag is the only state Update and the routine share, and Unlock
 * clears it before each run. Disabling the view starts the reward timer on the ticker service,
 * whether or not the unlock finished.
 */
using System.Collections;
using System.Collections.Generic;
using TabTale;
using UnityEngine;
using UnityEngine.UI;


public class GiftUnlockView : GameView {
    [Inject]
    public TickerService tickerService { get; set; }

    public RectTransform screen;
    public RectTransform coinLabel;
    public Text plusCoins;
    public ParticleSystem coinsBurst;
    public Transform giftBox;
    public Button btnContinue;
    public Text tapInfo;
    Routine unlockTween;

    bool tapped = false;

    [Header ("Flash")]
    public Image flashMask;
    public AnimationCurve flashEase;

    /// <summary>
    /// Fades the flash mask's alpha along flashEase over half a second. Because counter grows only
    /// after each yield, the first frame samples t = 0. The last sample can fall just short of t =
    /// 1, because the loop ends as soon as counter passes 0.5. The mask is hidden again afterwards.
    /// </summary>
    public IEnumerable FlashTween () {
        flashMask.gameObject.SetActive (true);

        Color c = Color.white;
        c.a = 0;
        float t = 0;
        float counter = 0;

        while (counter <= 0.5f) {
            t = counter / 0.5f;
            c.a = flashEase.Evaluate (t);
            flashMask.color = c;

            yield return null;
            counter += Time.deltaTime;
        }

        flashMask.gameObject.SetActive (false);
    }

    /// <summary>
    /// Latches the first left-button press. The flag stays set until the next Unlock call clears
    /// it, so later presses do nothing.
    /// </summary>
    void Update () {
        if (tapped) {
            return;
        }

        if (Input.GetMouseButtonDown (0)) {
            tapped = true;
        }
    }

    /// <summary>
    /// Any earlier routine is destroyed first, so two routines never drive the same UI. The tapped
    /// flag is cleared before the new routine starts, so a press made before this call cannot skip
    /// the wait for a tap.
    /// </summary>
    public void Unlock (int amount) {
        if (unlockTween != null) {
            RoutineManager.Core.destroyRoutine (unlockTween);
        }
        tapped = false;
        unlockTween = RoutineManager.Core.startRoutineAsap (UnlockScreenRoutine (amount));

        screen.gameObject.SetActive (true);

    }

    IEnumerable UnlockScreenRoutine (int coinAmount) {
        btnContinue.gameObject.SetActive (false);
        tapInfo.gameObject.SetActive (true);
        coinLabel.gameObject.SetActive (false);

        giftBox.gameObject.SetActive (true);

        // Polls the tapped flag, yielding 0.1f between checks, until Update latches a press.
        while (!tapped) {
            yield return 0.1f;
        }

        // The flash runs as its own routine, alongside the rest of this sequence.
        RoutineManager.Core.startRoutine (FlashTween ());

        yield return 0.2f;

        btnContinue.gameObject.SetActive (true);
        tapInfo.gameObject.SetActive (false);
        giftBox.gameObject.SetActive (false);

        // Stopping and clearing before Play restarts the burst from empty, even if a burst from an
        // earlier unlock is still showing.
        coinsBurst.Stop ();
        coinsBurst.Clear ();
        coinsBurst.Play ();

        coinLabel.gameObject.SetActive (true);

        float t = 0;
        float counter = 0;
        while (counter <= 0.6f) {
            t = counter / 0.6f;
            // The cast truncates, so the label only counts up. For example, with an amount of 50
            // and counter at 0.3, t is 0.5 and the label shows "+25".
            plusCoins.text = "+" + (int)(t * coinAmount);

            yield return null;
            counter += Time.deltaTime;
        }

        // The loop can end before t reaches 1, so the exact amount is written at the end.
        plusCoins.text = "+" + coinAmount;

    }

    /// <summary>
    /// Runs whenever the view is disabled, so hiding the screen in any way starts the reward timer
    /// again.
    /// </summary>
    public void OnDisable () {
        logger.Log (Tag, "OnDisable - Starting reward timer");
        tickerService.StartRewardTimer ();
    }
}
