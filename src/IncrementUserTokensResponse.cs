/*
 * Holds the error, success flag and updated user after incrementing tokens.
 */
using ZaltaZa;

public class IncrementUserTokensResponse
{
    public string error;
    public bool success;
    public User user;
}
