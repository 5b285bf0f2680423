/*
 * Result of a warning call: a numeric Status plus response or error text in Value.
 */
namespace Veldelix.API.Basic
{
    public class Ret
    {
        public string Value { get; set; }
        public int Status { get; set; }
        public Ret()
        {
        }
        public Ret(int status)
        {
            Status = status;
        }
    }
}
