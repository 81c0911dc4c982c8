// Stand-in for the native video player (a device, not rebuilt): nothing is decoded. A loaded file
// shows a blank frame and "plays" for a fixed length, then ends or starts again when looping.
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class VideoController : Singleton<VideoController>
{
	public enum MEDIAPLAYER_STATE { NOT_READY, READY, END, PLAYING, PAUSED, STOPPED, ERROR }

	public delegate void VideoReady();
	public delegate void VideoEnd();
	public delegate void UpdateTexture();

	/// <summary>How long every clip plays in the stand-in, in seconds.</summary>
	public const float ClipLength = 3f;

	public VideoReady OnReady;
	public VideoEnd OnEnd;
	public UpdateTexture OnUpdateTexture;

	public Image playImage;
	public bool m_bAutoPlay = true;
	public bool m_bLoop;
	public bool pauseImmeditately;
	public Texture2D m_VideoTexture;

	private MEDIAPLAYER_STATE m_state = MEDIAPLAYER_STATE.NOT_READY;
	private float m_position;

	public MEDIAPLAYER_STATE GetCurrentState()
	{
		return m_state;
	}

	public void Load(string url)
	{
		string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
		m_position = 0;
		if (!File.Exists(path)) {
			Debug.Log(GetType() + " cannot load " + url);
			m_state = MEDIAPLAYER_STATE.ERROR;
			return;
		}
		m_VideoTexture = new Texture2D(640, 360);
		m_state = MEDIAPLAYER_STATE.READY;
		if (OnUpdateTexture != null) {
			OnUpdateTexture();
		}
		if (OnReady != null) {
			OnReady();
		}
		if (m_bAutoPlay) {
			Play();
			if (pauseImmeditately) {
				setState(MEDIAPLAYER_STATE.PAUSED);
			}
		}
	}

	public void Play()
	{
		if (m_state != MEDIAPLAYER_STATE.NOT_READY && m_state != MEDIAPLAYER_STATE.ERROR) {
			setState(MEDIAPLAYER_STATE.PLAYING);
		}
	}

	public void Stop()
	{
		m_position = 0;
		if (m_state != MEDIAPLAYER_STATE.NOT_READY && m_state != MEDIAPLAYER_STATE.ERROR) {
			setState(MEDIAPLAYER_STATE.STOPPED);
		}
	}

	public void TogglePlay()
	{
		if (m_state == MEDIAPLAYER_STATE.PLAYING) {
			setState(MEDIAPLAYER_STATE.PAUSED);
		} else {
			Play();
		}
	}

	private void setState(MEDIAPLAYER_STATE state)
	{
		m_state = state;
		if (playImage) {
			playImage.enabled = state == MEDIAPLAYER_STATE.PAUSED;
		}
	}

	void Update()
	{
		if (m_state != MEDIAPLAYER_STATE.PLAYING) {
			return;
		}
		m_position += Time.deltaTime;
		if (m_position < ClipLength) {
			return;
		}
		m_position = 0;
		if (!m_bLoop) {
			setState(MEDIAPLAYER_STATE.END);
			if (OnEnd != null) {
				OnEnd();
			}
		}
	}
}
