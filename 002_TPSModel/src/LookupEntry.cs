/*
 * One entry of a lookup table (.inf file), a row key;code;text kept under its key in the tables
 * of Model.
 */
namespace TPSModel
{
    public class LookupEntry
    {
        public string Code { get; set; }

        public string Text { get; set; }
    }
}
