/*
 * Adds an authenticated flag to the fields inherited from UserResponse.
 */
using ZaltaZa;

public class AuthenticateUserResponse : UserResponse
{
    public bool authenticated;
}
