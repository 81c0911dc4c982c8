/*
 * Holds the error, success flag and updated user after a bonus-content purchase.
 */
using ZaltaZa;

public class PurchaseBonusContentResponse
{
    public string error;
    public bool success;
    public User user;
}
