namespace PRITENIX.HUB;

/// <summary>Contact a public user leaves with an inquiry; it replaces the company's e-mail and phone in the sent inquiry.</summary>
public class UserContactModel
{
    public string Email { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
}
