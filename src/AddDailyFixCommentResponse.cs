/*
 * Holds the error, comment list and server time from adding a daily-fix comment.
 */
using System.Collections.Generic;

using ZaltaZa;

public class AddDailyFixCommentResponse
{
    public string error;
    public List<Comment> comments;
    public string server_time;
}
