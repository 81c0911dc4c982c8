using System.Collections.Generic;

using ZaltaZa;

/// <summary>
/// Reply listing daily-fix comments; field names mirror the server's keys.
/// </summary>
public class CommentResponse
{
    public string error;
    public List<Comment> comments;
    public string server_time;
}
