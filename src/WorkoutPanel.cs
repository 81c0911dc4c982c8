/*
 * Builds the daily workout screen from today's DailyFix and the comments returned by
 * latestPositiveComments(5). Only when the fix has exercises does Start fill the exercise label
 * grid and comment list, size both from the canvas width and subscribe to NetworkManager
 * downloads; after 1.5 seconds it configures the shared VideoController and starts playing
 * exercise videos in turn. Each video end loads the next one, wrapping to the first. Comment
 * images that throw IOException while being read are retried every half second. OnDestroy detaches
 * every handler from both singletons, stops playback and destroys the comment textures.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using ZaltaZa;


public class WorkoutPanel : MonoBehaviour 
{
    [HideInInspector] public GridLayoutGroup exerciseLabelGrid;
    [HideInInspector] public VerticalLayoutGroup commentsGrid;
    [HideInInspector] public ScrollRect commentsScrollRect;

    public Image videoImage;
    public LayoutElement videoLayout;

    /// <summary>
    /// Index of the exercise whose video setNextVideo tries next; it advances only after a
    /// successful Load and resets to 0 once it reaches the exercise count.
    /// </summary>
    private int m_currentVideoIndex  = 0;

    public GameObject exerciseLabelPrefab;
    public GameObject commentPrefab;
    
    public Image    playImage;

    List<ZaltaZa.Comment> m_comments;
    ZaltaZa.DailyFix m_fix;
    /// <summary>
    /// Cached once in Start; every padding, font size and video height in this class is a fraction
    /// of it.
    /// </summary>
    float m_canvasWidth = 0;

    /// <summary>
    /// Filled by setComments, then sized by setLayout and searched by OnImageDownloadComplete.
    /// </summary>
    private List<CommentCell> m_commentCellList = new List<CommentCell>();

    public GameObject exerciseScreenPrefab;
    public ProgressBar progressBar;

    #region built-in
	// Use this for initialization
	void Start () 
    {
        m_fix = ZaltaZa.DailyFix.todaysDailyFix;
        m_comments = ZaltaZa.Comment.latestPositiveComments(5);

        m_canvasWidth = NavigationController.Instance.canvasRectTransform.rect.width;
        if(m_fix != null)
        {
            Debug.Log("Fix: " + m_fix.date);
        }

        // Without a fix or exercises nothing is built, no handlers are attached and setNextVideo
        // never runs, so m_fix.exercises is never indexed.
        if(m_fix!=null && m_fix.exercises.Count>0) 
        {
            setExerciseLabels();
            setComments();
            // Must come after setComments, because it sizes the cells that setComments puts into
            // m_commentCellList.
            setLayout();
            StartCoroutine(setVideo());

            NetworkManager.Instance.OnExerciseVideoDownloadComplete += OnExerciseVideoDownloadComplete;
            NetworkManager.Instance.OnImageDownloadComplete += OnImageDownloadComplete;
        }
    }

    public void startWorkout_click() 
    {
        NavigationController.Instance.appendScreenWithGameObject(exerciseScreenPrefab, null);
    }

    #endregion

    private void OnExerciseVideoDownloadComplete(ZaltaZa.Exercise exercise)
    {
        Debug.Log ("OnExerciseVideoDownloadComplete: " + exercise.videoPath);
        
        // Loads a video on download completion only while the player is idle and the index is
        // still 0, meaning the first exercise's video has not yet been loaded in this pass.
        if(VideoController.Instance.isActiveAndEnabled &&
            VideoController.Instance.GetCurrentState() != VideoController.MEDIAPLAYER_STATE.PLAYING &&
            m_currentVideoIndex == 0
           ) 
        {
            setNextVideo();       
        }
    }

    #region video

    private IEnumerator setVideo()
    {
        yield return new WaitForSeconds(1.5f);

        VideoController.Instance.playImage = playImage;
        VideoController.Instance.m_bAutoPlay = true;
        VideoController.Instance.m_bLoop = false;

        VideoController.Instance.pauseImmeditately = false;

        // These handlers are attached only after the delay; removing them in OnDestroy has no
        // effect if they were never added.
        VideoController.Instance.OnReady += video_ready;
        VideoController.Instance.OnEnd += video_ended;
        VideoController.Instance.OnUpdateTexture += updateTexture_now;

        setNextVideo();
    }


    private void setNextVideo()
    {
        // Wraps the playlist: with 3 exercises, after the third loads the index is 3, so the next
        // call restarts at 0.
        if(m_currentVideoIndex >= m_fix.exercises.Count) 
        {
            m_currentVideoIndex = 0;
        }

        // If the file is missing nothing loads and the index stays, so the next call retries the
        // same exercise.
        if(m_fix.exercises[m_currentVideoIndex].exercise.videoExists) 
        {     
            Debug.Log("play video : " + m_currentVideoIndex + " " + m_fix.exercises[m_currentVideoIndex].exercise.videoPath);
            VideoController.Instance.Load("file://" + m_fix.exercises[m_currentVideoIndex].exercise.videoPath);
            
            m_currentVideoIndex++;
        }
    }

    private void video_ready()
    {
        VideoController.Instance.Play();

        // Sprite covers the whole video texture, centred pivot, 1 pixel per unit.
        videoImage.sprite = Sprite.Create(VideoController.Instance.m_VideoTexture, 
            new Rect(0, 0, VideoController.Instance.m_VideoTexture.width, VideoController.Instance.m_VideoTexture.height), 
            new Vector2(0.5f, 0.5f),
            1f
            );

        // Keeps the video's aspect ratio at full canvas width: canvas 1080, texture 1280x720 gives
        // 1080/1280*720 = 607.5.
        videoLayout.preferredHeight = NavigationController.Instance.canvasRectTransform.rect.width/VideoController.Instance.m_VideoTexture.width * VideoController.Instance.m_VideoTexture.height;
        
        Debug.Log (GetType().ToString() + " video_ready: " + VideoController.Instance.m_VideoTexture.width + " x " + VideoController.Instance.m_VideoTexture.height + " = " + 
            videoLayout.minHeight + " can: " + NavigationController.Instance.canvasRectTransform.rect
            );

    }

    /// <summary>
    /// Repeats video_ready's sprite and height update without calling Play, building a new sprite
    /// on each texture update.
    /// </summary>
    private void updateTexture_now()
    {
        videoImage.sprite = Sprite.Create(VideoController.Instance.m_VideoTexture, 
            new Rect(0, 0, VideoController.Instance.m_VideoTexture.width, VideoController.Instance.m_VideoTexture.height), 
            new Vector2(0.5f, 0.5f),
            1f
            );

        videoLayout.preferredHeight = NavigationController.Instance.canvasRectTransform.rect.width/VideoController.Instance.m_VideoTexture.width * VideoController.Instance.m_VideoTexture.height;
        
        Debug.Log (GetType().ToString() + " updateTexture_now: " + VideoController.Instance.m_VideoTexture.width + " x " + VideoController.Instance.m_VideoTexture.height + " = " + 
            videoLayout.minHeight + " can: " + NavigationController.Instance.canvasRectTransform.rect
            );
    }

    private void video_ended()
    {
        setNextVideo();
    }

    public void toggleVideo_clicked() 
    {
        Debug.Log("click");
        VideoController.Instance.TogglePlay();
    }
    #endregion
    private void setLayout() 
    {
        // force update layout here
        Canvas.ForceUpdateCanvases();

        //set the video size
        videoLayout.minHeight = m_canvasWidth/16*9;

        // exercise label
        int padding = (int)(m_canvasWidth * 0.01f);
        exerciseLabelGrid.padding = new RectOffset(padding*3, padding*3, padding, padding);
        exerciseLabelGrid.spacing = new Vector2(padding, padding);
        // Two columns fit the width after side padding and one gap: canvas 1080 gives padding 10,
        // so (1080-60-10)/2 = 505 wide and 65.65 high.
        float width = (m_canvasWidth-padding*6-exerciseLabelGrid.spacing.x)/2;
        exerciseLabelGrid.cellSize = new Vector2(width, width*0.13f);

        // comments
        padding = (int)(m_canvasWidth * 0.02f);

        commentsGrid.padding = new RectOffset(padding, padding, padding, padding);
        commentsGrid.spacing = padding*2;

        // The first cell's rect height serves as the common minimum; with no comments it is 0 and
        // the loop does nothing.
        float cellHeight = (m_commentCellList.Count>0)?m_commentCellList[0].GetComponent<RectTransform>().rect.height:0;

        foreach (CommentCell cell in m_commentCellList) 
        {
            // Each cell is at least the common height and grows to fit its label's preferred
            // height.
            cell.layout.minHeight = Mathf.Max(cellHeight, LayoutUtility.GetPreferredHeight(cell.commentLabelTransform));
        }

        Canvas.ForceUpdateCanvases();
        // The canvas is rebuilt first so the scroll content has its final size; 1 puts the list at
        // its top.
        commentsScrollRect.verticalNormalizedPosition = 1;
        Canvas.ForceUpdateCanvases();
    }

    private void setExerciseLabels() 
    {
        foreach (ZaltaZa.DailyExercise dailyExercise in m_fix.exercises) 
        {
            ExerciseLabel label = Instantiate(exerciseLabelPrefab).GetComponent<ExerciseLabel>();

            // Shows reps with a suffix, so 12 reps becomes "12x".
            label.repsText.text = dailyExercise.reps.ToString() + "x";
            label.titleText.text = dailyExercise.exercise.title;

            // Passing false keeps the prefab's local values so the grid lays out the label.
            label.transform.SetParent(exerciseLabelGrid.transform, false);
        }
    }

    private void setComments() 
    {
        foreach (ZaltaZa.Comment comment in m_comments) 
        {
            CommentCell commentCell = Instantiate(commentPrefab).GetComponent<CommentCell>();
            commentCell.comment = comment;
            commentCell.transform.SetParent(commentsGrid.transform, false);
            
            // Font scales with canvas width: 1080 gives size 54.
            commentCell.commentLabel.fontSize = (int)(m_canvasWidth * 0.05f);
            // Bold user name with each word capitalised by the current culture, then the trimmed
            // comment on the next line.
            commentCell.commentLabel.text = "<b>" + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(comment.user_name) + "</b>\n" + comment.comment.Trim();

            try 
            {
                if(comment.textureExists) 
                {
                    commentCell.image.sprite = comment.sprite;
                }
            }
            catch (System.IO.IOException) 
            {
                // Reading the image threw IOException, so setCommentImage retries after half a
                // second.
                StartCoroutine(setCommentImage(commentCell, comment));
            }

            // Added even without an image so OnImageDownloadComplete can later find this cell.
            m_commentCellList.Add(commentCell);
        }
    }

    private void OnImageDownloadComplete(ZaltaZa.BaseContent baseContent)
    {
        // Exact type match, so subclasses of Comment are ignored.
        if(baseContent.GetType() == typeof(ZaltaZa.Comment)) 
        {
            Comment comment = (Comment)baseContent;

            foreach (CommentCell commentCell in m_commentCellList) 
            {
                // Cells are matched by comment id, and every matching cell gets the downloaded
                // image.
                if(commentCell.comment.id == comment.id) 
                {
                    try 
                    {
                        Debug.Log("cell found: " + comment.user_name + " " + comment.textureExists);

                        if(comment.textureExists) 
                        {
                            commentCell.image.sprite = comment.sprite;
                        }
                    }
                    catch(System.IO.IOException ex) 
                    {
                        Debug.Log("a IOException: " + ex.Message);
                        StartCoroutine(setCommentImage(commentCell, comment));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Waits half a second and tries again, starting a fresh copy of itself on every IOException;
    /// if textureExists is false it stops without setting an image.
    /// </summary>
    private IEnumerator setCommentImage(CommentCell cell, ZaltaZa.Comment comment)
    {
        yield return new WaitForSeconds(.5f);

        try 
        {
            if(comment.textureExists) 
            {
                cell.image.sprite = comment.sprite;
            }
        }
        catch (System.IO.IOException ex) 
        {
            Debug.Log("a IOException: " + ex.Message);
            StartCoroutine(setCommentImage(cell, comment));
        }
    }

    public void toggleStats_clicked() 
    {
        progressBar.toggleStatsView();
    }

    private void OnDestroy() 
    {
        // Both managers are shared instances that outlive this panel, so the handlers are removed
        // to stop callbacks into the destroyed panel.
        NetworkManager.Instance.OnExerciseVideoDownloadComplete -= OnExerciseVideoDownloadComplete;
        NetworkManager.Instance.OnImageDownloadComplete -= OnImageDownloadComplete;

        VideoController.Instance.OnReady -= video_ready;
        VideoController.Instance.OnEnd -= video_ended;
        VideoController.Instance.OnUpdateTexture -= updateTexture_now;

        VideoController.Instance.Stop();

        foreach (ZaltaZa.Comment comment in m_comments) 
        {
            // The textures loaded for the shown comments are destroyed with the panel.
            Texture.Destroy(comment.texture);
        }
    }
}
