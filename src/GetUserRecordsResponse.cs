/*
 * Holds the user record or an error from a records request.
 */
using ZaltaZa;

public class GetUserRecordsResponse
{
    public User user;
    public string error;
}
