namespace RallaLix
{
    public partial class SigningOptions
    {
    }
}
