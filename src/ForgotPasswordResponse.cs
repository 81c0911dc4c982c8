/// <summary>
/// Reply to a password reset request; an empty error means the reset was sent.
/// </summary>
public class ForgotPasswordResponse
{
    public string error;
}
