/*
 * Adds a success flag to the fields inherited from UserResponse.
 */
using ZaltaZa;

public class CreateUserResponse : UserResponse
{
    public bool success;
}
