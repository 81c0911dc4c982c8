/*
 * Drives a two-colour progress indicator and a collapsible stats panel. Awake shows the current
 * user's tokens and sets the fill to the start of the current day's segment. Start measures the
 * canvas, bar and circle sprite to work out the expanded layout. toggleStatsView picks the target
 * layout, records the current positions as the start and starts an animation that Update steps
 * through over AnimationDuration seconds; it relies on the expanded values Start computes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour {
	
	private const float AnimationDuration = 0.2f;

	public RectTransform mainContainerRectTransform;
	public RectTransform statsViewRectTransfrom;
	public Text userTokensLabel;
	public RectTransform progressBarRectTransform;
	public Image progressRedBarImage;
	public Image progressRedCircleImage;
	public Image progressGeryBarImage;
	public Image progressGeryCircleImage;
	public float mainContainerExpandedRation = 0.6f;

	private float m_animationStartTime;
	private bool m_animationIsRunning;

	private float m_expandedMainContainerPosition;
	private float m_expandedProgressBarPosition;
	private float m_expandedCircleYOffset;
	private float m_expandedBarXOffset;

	private Vector2 m_mainContainerEndPosition;
	private Vector2 m_circleEndOffset;
	private Vector2 m_barMinEndOffset;
	private Vector2 m_barMaxEndOffset;
	
	private Vector2 m_mainContainerStartPosition;
	private Vector2 m_circleStartOffset;
	private Vector2 m_barMinStartOffset;
	private Vector2 m_barMaxStartOffset;

	private int m_previousDaysCompleted;

	/// <summary>
	/// Cumulative fill levels indexed by completed days; setProgress reads index and index+1, so
	/// the completed-day count must lie between 0 and 4.
	/// </summary>
	private float[] fullDayFillAmounts = new float[] {.059478622f,
		.3729557f,
		.6864471f,
		1f,
		1f,
		1f};

	// Use this for initialization
	private void Awake() {
		ZaltaZa.User user = ZaltaZa.User.currentUser;
		userTokensLabel.text = user.tokens.ToString();

		m_previousDaysCompleted = user.previousNumberOfCompletedDailyFixes;

		setProgress(0f);
	}

	private void Start () {		
		Canvas.ForceUpdateCanvases();

		var canvasSize = NavigationController.Instance.canvasRectTransform.rect;

		float circleAspectRatio = (float)progressRedCircleImage.sprite.texture.height/progressRedCircleImage.sprite.texture.width;

		float barWidth = progressRedBarImage.rectTransform.rect.height;
		float barHeight = progressRedBarImage.rectTransform.rect.width;
		m_expandedMainContainerPosition = -statsViewRectTransfrom.rect.height + barWidth ;
		m_expandedProgressBarPosition = m_expandedMainContainerPosition * 0.1f;
		m_expandedBarXOffset = canvasSize.width * 0.05f;
		float totalBarLength = barHeight - (m_expandedBarXOffset * 2);
		float unscaledCircleHeight = totalBarLength * circleAspectRatio;
		// Half the gap between the scaled circle height and the bar thickness; Update mirrors it
		// into offsetMin, so the circle grows equally on both sides.
		m_expandedCircleYOffset = (unscaledCircleHeight - barWidth) / 2;


	}
		
	public void  setProgress(float amount) {
		int currentLevelIndex = m_previousDaysCompleted;
		// Interpolates within the current day's segment, e.g. 1 day completed and amount 0.5 gives
		// (0.6864471 - 0.3729557) * 0.5 + 0.3729557 ≈ 0.5297.
		float amountFilled = (fullDayFillAmounts[currentLevelIndex + 1] - fullDayFillAmounts[currentLevelIndex]) * amount + fullDayFillAmounts[currentLevelIndex];

		progressRedBarImage.fillAmount = amountFilled;
		progressRedCircleImage.fillAmount = amountFilled;

		// The grey images take the complement, so red and grey fills always add up to 1.
		progressGeryBarImage.fillAmount = 1 - amountFilled; 
		progressGeryCircleImage.fillAmount = 1 - amountFilled;
	}


	public void toggleStatsView() {
		// The state comes from the container's current position rather than a flag, so a toggle
		// during an animation heads for the opposite layout from wherever the container is at that
		// moment.
		bool expanded = Mathf.Abs(mainContainerRectTransform.anchoredPosition.y) > Mathf.Abs(m_expandedMainContainerPosition) / 2;

		if (expanded) {
			m_mainContainerEndPosition = Vector2.zero;
			m_circleEndOffset = Vector2.zero;
			m_barMinEndOffset = Vector2.zero;
			m_barMaxEndOffset = Vector2.zero;
		}
		else {
			m_mainContainerEndPosition = new Vector2(0, m_expandedMainContainerPosition);
			m_circleEndOffset = new Vector2(0, m_expandedCircleYOffset);
			m_barMinEndOffset = new Vector2(m_expandedBarXOffset,  m_expandedProgressBarPosition);
			m_barMaxEndOffset = new Vector2(-m_expandedBarXOffset, m_expandedProgressBarPosition);
		}

		m_mainContainerStartPosition 	= mainContainerRectTransform.anchoredPosition;
		m_circleStartOffset 			= progressRedCircleImage.rectTransform.offsetMax;
		m_barMinStartOffset 			= progressBarRectTransform.offsetMin;
		m_barMaxStartOffset 			= progressBarRectTransform.offsetMax;

		m_animationStartTime = Time.time;
		m_animationIsRunning = true;
	}

	void Update () {
		if (m_animationIsRunning) {

			// On the last frame step can pass 1; Vector2.Lerp clamps t to 1, so every value lands
			// exactly on its end value before the animation stops.
			float step = (Time.time - m_animationStartTime) / AnimationDuration;

			mainContainerRectTransform.anchoredPosition = Vector2.Lerp(m_mainContainerStartPosition, m_mainContainerEndPosition, step);
			progressBarRectTransform.offsetMin = Vector2.Lerp(m_barMinStartOffset, m_barMinEndOffset, step);
			progressBarRectTransform.offsetMax = Vector2.Lerp(m_barMaxStartOffset, m_barMaxEndOffset, step);

			progressRedCircleImage.rectTransform.offsetMax = Vector2.Lerp(m_circleStartOffset, m_circleEndOffset, step);
			progressRedCircleImage.rectTransform.offsetMin = -progressRedCircleImage.rectTransform.offsetMax; 

			if (step >= 1) {
				m_animationIsRunning = false;
			}

		}
	}
}
