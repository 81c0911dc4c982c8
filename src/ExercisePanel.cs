/*
 * Runs one exercise screen of today's daily fix: it lays out the panel from the canvas width,
 * shows the exercise's tips, numbers and looping video, and drives the Done button through a chain
 * of timed animations. Start picks the exercise from the navigation screen count and sizes
 * everything, setVideo hooks video callbacks a second later, and Update advances whichever
 * animation is running. Finishing a rest countdown counts one set; after the last set the panel
 * either appends the next exercise screen or replaces itself with the results screen. Event
 * handlers added in Start and setVideo are removed in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.IO;
using ZaltaZa;

public class ExercisePanel : MonoBehaviour {

    public HorizontalLayoutGroup infoLayoutGroup;
    public VerticalLayoutGroup bottomLayoutGroup;
    
    public LayoutElement videoLayout;
    public LayoutElement infoLayout;

    public CircleInfoCell repsCell;
    public CircleInfoCell setsCell;
    public CircleInfoCell restCell;

    public Image videoImage;

    public Text textLabel;

    public Image ringImage;
    public Image doneButtonImage;
    public Text skipButton;

    public Text countDownLeftText, countDownCenterText, countDownRightText;

    public Texture2D doneTexture;
    public Texture2D beginTexture;

    public Image playImage;

    private float m_canvasWidth;
    private Vector2 m_doneButtonStartSize = Vector2.zero;

    /// <summary>
    /// Assigned in Start from today's daily fix, so any value set in the Inspector is overwritten.
    /// </summary>
    public DailyFix dailyFix;
    private DailyExercise m_dailyExercise;

    /// <summary>
    /// Time.time when the current animation began; with m_animationDuration it gives that
    /// animation's 0-to-1 progress.
    /// </summary>
    private float m_animationStartTime;
    private float m_animationDuration;

    /// <summary>
    /// False until the first Done press has played its animations; after that, an Expand that ends
    /// starts the rest countdown instead of the Rotate.
    /// </summary>
    private bool begunPressed = false;

    /// <summary>
    /// Number of sets finished on this exercise; it is raised only when a countdown ends and drives
    /// both the set check and the progress bar.
    /// </summary>
    private int m_setIndex;


    /// <summary>
    /// Which animation updateAnimation is advancing; None means idle, and only then is a Done press
    /// accepted.
    /// </summary>
    private AnimationType m_animType;

    [SerializeField]
    public GameObject exerciseScreenPrefab;
    [SerializeField]
    public GameObject resultsScreenPrefab;

    public ProgressBar progressBar;

    public Text titleLabel;

    private bool loadCalled;

    enum AnimationType {
        None,
        Shrink,
        Expand,
        CoundDown,
        Rotate
    }


	void Start () {

        Debug.Log("numberOfAppenedScreens " + NavigationController.Instance.numberOfAppenedScreens);

        // Keeps the device screen from dimming while the workout runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // The daily fix and exercise must be set before the label, layout and progress calls
        // below, which all read them.
        dailyFix = DailyFix.todaysDailyFix;
        m_dailyExercise = dailyFix.exercises[exerciseIndex];


        m_canvasWidth = NavigationController.Instance.canvasRectTransform.rect.width;

        setTips("<b>Tips</b>\n" + m_dailyExercise.exercise.tips);
        
        setExerciseLabels();
        setLayout();
        setButtons();

        StartCoroutine(setVideo());

        Debug.Log("Exercise " + exerciseIndex);

        updateProgress();
        NetworkManager.Instance.OnExerciseVideoDownloadComplete += new NetworkManager.ExerciseVideoDownloadComplete(OnExerciseVideoDownloadComplete);
	}

    /// <summary>
    /// Screen count minus two, never below zero: with 3 appended screens this gives exercise 1, and
    /// with 0 or 1 it gives 0.
    /// </summary>
    private int exerciseIndex {
        get {
            return Mathf.Max(NavigationController.Instance.numberOfAppenedScreens-2, 0);
        }
    }

    /// <summary>
    /// Maps the overall position to 0–1: each exercise owns an equal slice and finished sets fill
    /// that slice. With 4 exercises, exercise 1 and 2 of 3 sets done, the slice runs 0.25 to 0.5
    /// and the result is 0.25 + 0.25 × 2/3 ≈ 0.417.
    /// </summary>
    void updateProgress() {
        float max = dailyFix.exercises.Count;
        float exercise = exerciseIndex;

        float next = exercise + 1;

        float startValue = exercise / max;
        float endValue = next / max;

        float setProgress = (float)m_setIndex / m_dailyExercise.sets;

        float progress = Mathf.Lerp(startValue, endValue, setProgress);

        progressBar.setProgress(progress);
    }

    /// <summary>
    /// Removes the handlers added in Start and setVideo so the shared VideoController and
    /// NetworkManager stop calling this destroyed panel; C# delegates compare by target and method,
    /// so the fresh delegates match the ones added.
    /// </summary>
    void OnDestroy() {
        VideoController.Instance.Stop();
        VideoController.Instance.OnReady -= new VideoController.VideoReady(video_ready);
        VideoController.Instance.OnUpdateTexture -= new VideoController.UpdateTexture(updateTexture_now);
        NetworkManager.Instance.OnExerciseVideoDownloadComplete -= new NetworkManager.ExerciseVideoDownloadComplete(OnExerciseVideoDownloadComplete);
    }
    #region Setup Layout
    /// <summary>
    /// Sizes everything from the canvas width. For a 1080-wide canvas the video gets a 16:9 minimum
    /// height of 607.5, the info row 216, info padding 21, tip font 54, and the bottom group
    /// padding and spacing 54.
    /// </summary>
    void setLayout() {
        this.skipButton.gameObject.SetActive(false);
        this.videoLayout.minHeight = m_canvasWidth / 16.0f * 9.0f;
        this.infoLayout.minHeight = m_canvasWidth * 0.2f;

        int padding = (int)(m_canvasWidth * 0.02f);
        this.infoLayoutGroup.padding = new RectOffset(padding, padding, padding, padding);
        this.textLabel.fontSize = (int)(m_canvasWidth * 0.05f);
        padding = (int)(m_canvasWidth * 0.05f);
        this.bottomLayoutGroup.padding = new RectOffset(padding, padding, padding, padding);
        this.bottomLayoutGroup.spacing = padding;

        // Forces layout so the countdown text rect has its real height before the font size is
        // taken as 60% of it.
        Canvas.ForceUpdateCanvases();
        Debug.Log("text width : "+ countDownLeftText.rectTransform.rect.width+ " ,  "+ countDownLeftText.rectTransform.rect.height);
        this.countDownLeftText.fontSize = (int)(this.countDownLeftText.rectTransform.rect.height*0.6f);
        this.countDownRightText.fontSize = this.countDownLeftText.fontSize;
        this.countDownCenterText.fontSize = this.countDownLeftText.fontSize;

    }

    void setExerciseLabels() {
        titleLabel.text = m_dailyExercise.exercise.title;
        repsCell.titleLabel.text = "REPS";
        setsCell.titleLabel.text = "SETS";
        restCell.titleLabel.text = "REST TIME";
        repsCell.circleLabel.text = "" + m_dailyExercise.reps;
        setsCell.circleLabel.text = "" + m_dailyExercise.sets;
        restCell.circleLabel.text = "" + m_dailyExercise.rest;

        // Rests under a minute show plain seconds; longer ones show m:ss, so 125 becomes "2:05".
        // The label is then inset by 10% of its height at top and bottom, read after a forced
        // layout so the height is current.
        int rest = m_dailyExercise.rest;
        if (rest < 60) {
            restCell.circleLabel.text = "" + rest;
        } else {

            int seconds = rest % 60;
            Canvas.ForceUpdateCanvases();
            this.restCell.circleLabel.text = "" + (rest / 60) + ":" + ((seconds < 10) ? "0" : string.Empty) + seconds;
            this.restCell.circleLabel.rectTransform.offsetMax = new Vector3(0, -this.restCell.circleLabel.rectTransform.rect.height * 0.1f);
            this.restCell.circleLabel.rectTransform.offsetMin = new Vector3(0, +this.restCell.circleLabel.rectTransform.rect.height * 0.1f);
        }
    }


    void setTips(string tips) {
        textLabel.text = tips;
    }
    void setRepsText() {

        setTips("Do "+m_dailyExercise.reps+ " " + m_dailyExercise.exercise.title+"\nPress Done when complete");

    }

    /// <summary>
    /// Waits one second before hooking video events and starting a looping autoplay. If the file is
    /// not on disk yet, nothing loads here and OnExerciseVideoDownloadComplete loads it later.
    /// </summary>
    IEnumerator setVideo() {
        yield return new WaitForSeconds(1.0f);
        VideoController.Instance.playImage = playImage;
        VideoController.Instance.OnReady += new VideoController.VideoReady(video_ready);
        VideoController.Instance.OnUpdateTexture += new VideoController.UpdateTexture(updateTexture_now);
        VideoController.Instance.m_bAutoPlay = true;
        VideoController.Instance.m_bLoop = true;
        VideoController.Instance.pauseImmeditately = true;
        if (m_dailyExercise.exercise.videoExists) {
            VideoController.Instance.Load("file://" + m_dailyExercise.exercise.videoPath);
        }
    }

    /// <summary>
    /// Wraps the video texture in a sprite and sets the video height to keep its aspect at canvas
    /// width: a 640×360 video on a 1080-wide canvas gets 607.5.
    /// </summary>
    void video_ready() {
        videoImage.sprite = Sprite.Create(VideoController.Instance.m_VideoTexture, new Rect(0,0, VideoController.Instance.m_VideoTexture.width, VideoController.Instance.m_VideoTexture.height),new Vector2(0.5f,0.5f), 1.0f);
        videoLayout.preferredHeight = NavigationController.Instance.canvasRectTransform.rect.width / VideoController.Instance.m_VideoTexture.width * VideoController.Instance.m_VideoTexture.height;
        Debug.Log(this.GetType()+" video_ready: " + VideoController.Instance.m_VideoTexture.width + " x " + VideoController.Instance.m_VideoTexture.height + " = " + this.videoLayout.minHeight + " can: "+NavigationController.Instance.canvasRectTransform.rect);
    }

    void updateTexture_now() {
      
        videoImage.sprite = Sprite.Create(VideoController.Instance.m_VideoTexture, new Rect(0, 0, VideoController.Instance.m_VideoTexture.width, VideoController.Instance.m_VideoTexture.height), new Vector2(0.5f, 0.5f), 1.0f);
        videoLayout.preferredHeight = NavigationController.Instance.canvasRectTransform.rect.width / VideoController.Instance.m_VideoTexture.width * VideoController.Instance.m_VideoTexture.height;
        Debug.Log(this.GetType() + " updateTexture_now: " + VideoController.Instance.m_VideoTexture.width + " x " + VideoController.Instance.m_VideoTexture.height + " = " + this.videoLayout.minHeight + " can: " + NavigationController.Instance.canvasRectTransform.rect);
    }

    public void toggleVideo_clicked() {
        VideoController.Instance.TogglePlay();
    }

    /// <summary>
    /// Reloads the video only when the player is active and not playing, and only for a download of
    /// this panel's own exercise whose file now exists.
    /// </summary>
    void OnExerciseVideoDownloadComplete(Exercise exercise){
        Debug.Log("OnExerciseVideoDownloadComplete");
        if (VideoController.Instance.isActiveAndEnabled && VideoController.Instance.GetCurrentState () != VideoController.MEDIAPLAYER_STATE.PLAYING) {
            if (exercise.id == m_dailyExercise.exercise.id && m_dailyExercise.exercise.videoExists) {
                VideoController.Instance.Load("file://" + m_dailyExercise.exercise.videoPath);
            }
        }
    }
    #endregion

    #region Animation
    /// <summary>
    /// Shrinking the duration makes progress reach 1 on the next frame, so the running animation
    /// ends at once; the button is shown only during the rest countdown.
    /// </summary>
    public void skipButton_pressed() {
        m_animationDuration = 0.001f;
    }
    /// <summary>
    /// Presses while any animation runs are ignored.
    /// </summary>
    public void doneButton_pressed(){
        if (m_animType.Equals(AnimationType.None)) {
                    startAnimation(AnimationType.Shrink);
        }
    }

    public void toggleStats_clicked() {
        this.progressBar.toggleStatsView();
    }

    /// <summary>
    /// Resets to the idle state: only the Done button is visible, showing the Begin image at full
    /// size.
    /// </summary>
    void setButtons() {
        this.ringImage.enabled = false;
        this.countDownLeftText.enabled = false;
        this.countDownCenterText.enabled = false;
        this.countDownRightText.enabled = false;
        this.doneButtonImage.enabled = true;
        doneButtonImage.rectTransform.offsetMax = Vector2.zero;
        doneButtonImage.rectTransform.offsetMin = Vector3.zero;

        ringImage.rectTransform.offsetMax = Vector2.zero;
        ringImage.rectTransform.offsetMin = Vector3.zero;

        doneButtonImage.sprite = Sprite.Create(beginTexture, new Rect(0, 0, beginTexture.width, beginTexture.height), new Vector2(0.5f, 0.5f), 1);
    }


    /// <summary>
    /// Sets up the visuals and duration for one animation and restarts its clock. Shrink keeps the
    /// Done button's first measured size, which Expand and the later Shrinks reuse as their size
    /// range.
    /// </summary>
    void startAnimation(AnimationType a) {
        if (a.Equals(AnimationType.Shrink)) {
            this.ringImage.enabled = false;
            this.countDownLeftText.enabled = false;
            this.countDownCenterText.enabled = false;
            this.countDownRightText.enabled = false;
            this.doneButtonImage.enabled = true;
            if (m_doneButtonStartSize == Vector2.zero) {
                m_doneButtonStartSize = this.doneButtonImage.rectTransform.rect.size;
            }
            m_animationDuration = 0.25f;
            updateProgress();
        } else if (a.Equals(AnimationType.Expand)) {
            this.countDownLeftText.enabled = false;
            this.countDownCenterText.enabled = false;
            this.countDownRightText.enabled = false;
            this.doneButtonImage.enabled = false;
            this.ringImage.enabled = true;
            this.ringImage.rectTransform.sizeDelta = -m_doneButtonStartSize;
            this.ringImage.color = Color.white;
            this.ringImage.fillAmount = 1.0f;
            m_animationDuration = 1.0f;

        } else if (a.Equals(AnimationType.Rotate)) {
            this.countDownLeftText.enabled = false;
            this.countDownCenterText.enabled = false;
            this.countDownRightText.enabled = false;
            this.doneButtonImage.enabled = true;
            this.ringImage.enabled = false;
            setRepsText();
            this.doneButtonImage.sprite = Sprite.Create(doneTexture, new Rect(0, 0, doneTexture.width, doneTexture.height), new Vector2(0.5f, 0.5f), 1);
            this.doneButtonImage.rectTransform.sizeDelta = Vector3.zero;
            this.doneButtonImage.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0, -90.0f, 0));
            m_animationDuration = 0.5f;
        } else if (a.Equals(AnimationType.CoundDown)) {
            this.countDownLeftText.enabled = true;
            this.countDownCenterText.enabled = true;
            this.countDownRightText.enabled = true;
            this.doneButtonImage.enabled = false;
            this.ringImage.enabled = true;
            this.ringImage.color = Color.white;
            this.ringImage.fillAmount = 0.0f;
            this.ringImage.rectTransform.sizeDelta = Vector3.zero;
            // The countdown lasts the exercise's rest time in seconds.
            m_animationDuration = m_dailyExercise.rest;

            m_tempDateTime = new System.DateTime(1990, 2, 1, 1, 0, 0);
            m_tempDateTime.AddSeconds(m_animationDuration);
            this.skipButton.gameObject.SetActive(true);
            setTips("Have A Rest");

        }

        this.m_animationStartTime = Time.time;
        m_animType = a;
    }
    DateTime m_tempDateTime;

    /// <summary>
    /// Runs each frame. Progress is elapsed time over duration and can pass 1 on the final frame.
    /// First Done press: Shrink, Expand, then Rotate, which shows the Done image and reps text.
    /// Later presses: Shrink, Expand, then the rest countdown.
    /// </summary>
    void updateAnimation() {
        if (!m_animType.Equals(AnimationType.None)) {
            float currentTime = Time.time - m_animationStartTime;
            float progress = currentTime / m_animationDuration;

            if (m_animType == AnimationType.Shrink) {
                this.doneButtonImage.rectTransform.sizeDelta = Vector2.Lerp(Vector2.zero, -m_doneButtonStartSize, progress);
            } else if (m_animType == AnimationType.Expand) {
                this.ringImage.rectTransform.sizeDelta = Vector2.Lerp(-m_doneButtonStartSize, m_doneButtonStartSize, Mathf.Sin(progress*Mathf.PI*0.5f));
                // Alpha starts at 0.8 and falls below zero before the ring reaches full size.
                this.ringImage.color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f - progress - 0.2f);

            } else if (m_animType == AnimationType.Rotate) {
                this.doneButtonImage.transform.localRotation = Quaternion.Lerp(Quaternion.Euler(new Vector3(0, -90.0f, 0)), Quaternion.identity, progress);
            } else if (m_animType == AnimationType.CoundDown) {
                this.ringImage.fillAmount = progress;
                // Passes the remaining whole seconds: a 30-second rest with 12.4 s gone gives 17.
                Utils.setToMinutes((int)(m_animationDuration - currentTime), this.countDownLeftText, this.countDownRightText);

            }

            if (progress >= 1.0f) {
                if (m_animType.Equals(AnimationType.Shrink)) {
                    startAnimation(AnimationType.Expand);
                } else if (m_animType.Equals(AnimationType.Expand)) {
                    if (begunPressed) {
                        startAnimation(AnimationType.CoundDown);
                    } else {

                        startAnimation(AnimationType.Rotate);

                    }
                    begunPressed = true;
                } else if (m_animType.Equals(AnimationType.CoundDown)) {
                    this.skipButton.gameObject.SetActive(false);
                    // One set is counted only when a rest countdown ends.
                    m_setIndex ++;
                    if (m_setIndex >= m_dailyExercise.sets) {
                        // With 5 exercises, exercise 4 goes to results; exercise 3 also fetches
                        // the fix's comments before the next screen is appended.
                        if(exerciseIndex >= dailyFix.exercises.Count-1){
                            NavigationController.Instance.replaceScreenWithGameObject(resultsScreenPrefab);
                        }else{
                            if(exerciseIndex >= dailyFix.exercises.Count-2){
                                NetworkManager.Instance.fetchDailyFixComments(dailyFix);
                            }
                            NavigationController.Instance.appendScreenWithGameObject(exerciseScreenPrefab);
                        }


                        // The panel is left idle after navigating; otherwise a new Rotate starts
                        // the next set.
                        m_animType = AnimationType.None;
                    } else {
                        startAnimation(AnimationType.Rotate);
                    }

                } else if (m_animType.Equals(AnimationType.Rotate)) {

                    m_animType = AnimationType.None;
                } else {
                    m_animType = AnimationType.None;
                }
            }
        }
    }
    #endregion

	/// <summary>
	/// Advances the running animation once per frame.
	/// </summary>
	void Update () {
        updateAnimation();
	}   

    
    
}
