using ZaltaZa;

/// <summary>
/// Reply carrying a user record; field names mirror the server's keys.
/// </summary>
public class UserResponse
{
    public string error;
    public User user;
}
