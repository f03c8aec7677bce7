/*
 * Turns a plain password into the string stored for comparison.
 */
namespace VALRELIO.Services.Identification.Encode
{
    /// <summary>密码编码器</summary>
    public interface IPasswordEncoder
    {
        string Encode(string password);
    }
}
