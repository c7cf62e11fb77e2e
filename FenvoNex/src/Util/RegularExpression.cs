/*
 * Names two regular expression kinds, UrlExtractor and SrcExtractor, with underlying values 0 and
 * 1.
 */
namespace FenvoNex.Util
{
    public enum RegularExpression
    { UrlExtractor, SrcExtractor }
}
