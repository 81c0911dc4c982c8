/*
 * On start, seeds sixty daily fixes around today and a test user. It marks ten past fixes as
 * completed for the current user and logs the resulting completion state.
 */
using System;
using ZaltaZa;
using UnityEngine;

public class FixProgressTest : MonoBehaviour
{
    void Start()
    {
        DateTime today = DateTime.Today;

        int numberOfDays = 60;
        for (int i = 1; i <= numberOfDays; i++)
        {
            // numberOfDays / 2 is 30, so i = 1..60 gives dates from today-29 to today+30 with ids
            // 1..60. For example, i = 30 lands on today.
            var date = today.AddDays(-(numberOfDays / 2) + i);
            var df = new DailyFix() { id = i, date = date };
            DatabaseManager.SharedManager.insertOrReplace(df);
        }

        var user = new User() { user_id = 1, email = "test", first_name = "test", is_logged_in = true, last_completed_sprint_date = today.AddDays(-5) };
        DatabaseManager.SharedManager.insertOrReplace(user);
        User currentUser = User.currentUser;

        // Today and day -2 are left out, so the completion run has a gap. Every offset lies inside
        // the seeded -29 to +30 range.
        var daysToAdd = new int[] { -1, -3, - 4, - 5, - 6, - 7, - 8, - 9, - 10, - 11 };
        foreach (var day in daysToAdd)
        {
            DailyFix fix = DatabaseManager.SharedManager.dailyFix(today.AddDays(day));
            DatabaseManager.SharedManager.addCompletedDailyFixToUser(currentUser, fix);
        }

        var doneToday = currentUser.hasCompletedTodaysDailyFix;
        var previousCompleted = currentUser.previousNumberOfCompletedDailyFixes;
        Debug.Log("User: " + currentUser.user_id + " " + currentUser.first_name + " doneToday: " + doneToday + " previousCompleted: " + previousCompleted);
    }

    void Update()
    {

    }
}
