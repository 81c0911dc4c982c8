/*
 * Home screen: on start it fetches content when a daily fix exists, and its workout button opens
 * the results screen if today's fix is done, shows a popup when there is no fix dated today, or
 * else opens the given workout screen.
 */
using System;
using UnityEngine;

using UnityEngine.UI;
using ZaltaZa;

public class HomePanel : MonoBehaviour {

	
    public Popup popup;
    public UnityEngine.UI.Text popupTitleLabel;
    public UnityEngine.UI.Text popupMessageLabel;
    

    RectTransform m_canvasRectTransform ;

    public GameObject resultsScreenPrefab;

	void Start () {

        DailyFix dailyFix = ZaltaZa.DailyFix.todaysDailyFix;
        if(dailyFix != null){
            NetworkManager.Instance.fetchContent();
        }
	}

	void Update () {
	}
    void showPopup(string title, string message) {
        popupTitleLabel.text = title;
        popupMessageLabel.text = message;
       
        popup.animateShowOrHide(true);
    }

    public void screenButton_pressed(GameObject go) {
       
        NavigationController.Instance.replaceScreenWithGameObject(go);
    }
    /// <summary>
    /// A fix counts as today's only when its day, month and year all match the local clock; a
    /// missing fix shows the same popup.
    /// </summary>
    public void workoutButton_pressed(GameObject go) {
        DailyFix df = ZaltaZa.DailyFix.todaysDailyFix;
        DateTime todays = System.DateTime.Now;

        if(User.currentUser.hasCompletedTodaysDailyFix){
            NavigationController.Instance.replaceScreenWithGameObject(resultsScreenPrefab);

        }else if(df == null || df.date.Day != todays.Day || df.date.Month != todays.Month || df.date.Year != todays.Year) {

            showPopup("No Workout Found", "No workout for today was found.\nPlease comfirm you time and date settings are correct and try again.");
        }else{
            NavigationController.Instance.replaceScreenWithGameObject(go);

        }
    }
}
