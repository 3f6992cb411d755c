/*
 * The value formats a Sharp parameter can take: binary, decimal, hex, signed forms, and ASCII
 * text.
 */
namespace BRIVETEC.Command
{
    enum SharpParamType
    {
        BinDigit,
        Decimal,
        Hexadecimal,
        SignedDecimal,
        SignedHexadecimal,
        AsciiString,
    }
}
