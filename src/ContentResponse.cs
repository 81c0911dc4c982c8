using System;
using System.Collections.Generic;

using ZaltaZa;

/// <summary>
/// Reply to a content request; field names mirror the server's keys.
/// </summary>
public class ContentResponse
{
    public string error;
    public DateTime server_time;
    public List<BlogPost> blog_posts;
    public List<Purchase> products;
    public List<BonusContent> bonus_content;
    public List<Exercise> exercises;
    public List<DailyFix> daily_fixes;
}
