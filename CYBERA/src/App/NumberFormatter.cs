/*
 * Turns numeric values and device parameters into display text. FormatParameter switches on a
 * parameter's data type and, for floats, hands off to FormatSingleDigits, which falls back to the
 * magnitude-based FormatSingle once a value has more than six integer digits. FormatParameterSet
 * copies a ParSet into a temporary Parameter and runs the same path. Format strings and decimal
 * separators come from StringTable, and each NumberFormatInfo is built fresh per call, so calls
 * share no state.
 */
using Localization;
using CYBERA;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace App
{
    static class NumberFormatter
    {
        // converts float to string
        // if the value has more than 6 digits before the decimal separator, the magnitude dependent format is used
        public static string FormatSingleDigits(float value, int decimalDigits)
        {
            string result;
            // Example: 1234567f has 7 integer digits, so it takes the FormatSingle branch; 999999f
            // has 6 and stays on the fixed-digit branch.
            if (EvalDecimalPlaces(value) > 6)
            {
                // Commas in the magnitude-based result become dots, so this branch returns no
                // commas whatever the culture.
                result = FormatSingle(value).Replace(',', '.');
            }
            else
            {
                // The NumberFormatInfo passed as provider supplies the separator and the default
                // decimal-digit count that the format string from the table can pick up; its other
                // settings keep invariant defaults.
                var nfi = new NumberFormatInfo() { NumberDecimalDigits = decimalDigits, NumberDecimalSeparator = StringTable.StringSlot069() };
                result = string.Format(nfi, StringTable.fx(), value);
            }

            return result;
        }

        // returns the number of decimal places before the decimal separator
        // if no decimal places exist the return value is 0
        static int EvalDecimalPlaces(float value)
        {
            // Taking the absolute value makes negative numbers count like positives; anything
            // below 1 in magnitude, including NaN, returns 0.
            var val = Math.Abs(value);
            // Truncating log10 + 1 gives the integer digit count: 1 gives 1, 99.5 gives 2, 1000
            // gives 4.
            if (val >= 1)
                return (int)(Math.Log10(val) + 1);
            else
                return 0;
        }

        // converts a float value to string, the format depends on the magnitude of the value
        public static string FormatSingle(float value)
        {
            string appendix = StringTable.fY();

            // Zero is handled first because Log10(0) is negative infinity; it is printed in the
            // current culture's default format.
            if (value.Equals(0f))
            {
                return value.ToString();
            }

            // Exponent of the leading digit: 0.05 gives -2, 1234 gives 3.
            int decimalPlaces = (int)(Math.Floor(Math.Log10(Math.Abs(value))));

            // Magnitudes from 1 up to just under 1000 use the fy format.
            if (decimalPlaces >= 0 && decimalPlaces <= 2)
            {
                appendix = StringTable.fy();
            }
            else
            {
                // C#'s remainder keeps the dividend's sign, so negative exponents give -1 or -2.
                // Traced: 12345 (4) gives 1 and fZ, 123456 (5) gives 2 and fz, 0.05 (-2) gives fZ,
                // 0.5 (-1) gives fz. Exponents divisible by 3, such as 1234 (3) or 0.005 (-3),
                // match no case and keep fY.
                switch (decimalPlaces % 3)
                {
                    case -2:
                    case 1:
                        appendix = StringTable.fZ();
                        break;
                    case -1:
                    case 2:
                        appendix = StringTable.fz();
                        break;
                }
            }

            return (value.ToString(appendix));
        }

        // convert double to string
        public static string FormatDoubleDigits(double value, int decimalDigits)
        {
            // Unlike FormatSingleDigits, there is no magnitude check, so large values also use the
            // fixed-digit format, with the StringSlot133 separator.
            var nfi = new NumberFormatInfo() { NumberDecimalDigits = decimalDigits, NumberDecimalSeparator = StringTable.StringSlot133() };
            return string.Format(nfi, StringTable.fx(), value);
        }

        // convert double to string
        public static string FormatDouble(double value)
        {
            // A decimal's scale sits in bits 16 to 23 of the flags element, and >> binds tighter
            // than &, so this reads that scale. For example, 1.25 converts to a decimal with scale
            // 2, so two digits are kept. Casting NaN, infinity or a value outside decimal's range
            // throws OverflowException.
            int decimalDigits = decimal.GetBits((decimal)value)[3] >> 16 & 31;
            var nfi = new NumberFormatInfo() { NumberDecimalDigits = decimalDigits, NumberDecimalSeparator = StringTable.StringSlot069() };
            return string.Format(nfi, StringTable.fx(), value);
        }

        // convert a parameter to string
        public static string FormatParameter(Parameter parameter, List<string> enumStrings, out uint selIndex)
        {
            string parValString = StringTable.GA();

            selIndex = 0;

            // A data type with no case below keeps the initial GA text, and only the Enum case
            // changes selIndex.
            switch (parameter.parData.DataType)
            {
                case CYBERA.DType.U32:
                    uint value = parameter.parData.ValueU32;
                    byte[] valueBytes;
                    // The unit is matched without regard to case by upper-casing it before
                    // comparing with table entries. An unmatched unit prints the plain decimal
                    // value.
                    string unit = parameter.parData.Unit.ToUpper();
                    if (unit == StringTable.Ga())
                    {
                        // The value's four bytes, in the machine's byte order, are shown as ASCII
                        // characters between two GF markers.
                        valueBytes = BitConverter.GetBytes(value).ToArray();
                        parValString = StringTable.GF() + Encoding.ASCII.GetString(valueBytes) + StringTable.GF();
                    }
                    else if (unit == StringTable.GB())
                    {
                        parValString = StringTable.Gf() + value.ToString(StringTable.GG());
                    }
                    else if (unit == StringTable.Gb())
                    {
                        // The binary branches pad to 8, 16, 24 or 32 digits according to the unit.
                        // PadLeft never truncates, so 300 under the 8-digit unit prints 9 digits,
                        // and values above int.MaxValue cast to negative and print all 32 bits.
                        parValString = StringTable.Gh() + Convert.ToString((int)value, 2).PadLeft(8, '0');
                    }
                    else if (unit == StringTable.GC())
                    {
                        parValString = StringTable.Gf() + value.ToString(StringTable.Gg());
                    }
                    else if (unit == StringTable.Gc())
                    {
                        parValString = StringTable.Gh() + Convert.ToString((int)value, 2).PadLeft(16, '0');
                    }
                    else if (unit == StringTable.GD())
                    {
                        parValString = StringTable.Gf() + value.ToString(StringTable.GH());
                    }
                    else if (unit == StringTable.Gd())
                    {
                        parValString = StringTable.Gh() + Convert.ToString((int)value, 2).PadLeft(24, '0');
                    }
                    else if (unit == StringTable.GE())
                    {
                        parValString = StringTable.Gf() + value.ToString(StringTable.GB());
                    }
                    else if (unit == StringTable.Ge())
                    {
                        parValString = StringTable.Gh() + Convert.ToString((int)value, 2).PadLeft(32, '0');
                    }
                    else
                    {
                        parValString = parameter.parData.ValueU32.ToString();
                    }
                    break;
                case CYBERA.DType.Hex32:
                    uint hex = parameter.parData.ValueU32;
                    // Digit width follows the maximum value: MaxValueU32 0xFFFF has four hex
                    // digits, so values print with four.
                    parValString = hex.ToString(StringTable.Ek() + parameter.parData.MaxValueU32.ToString(StringTable.Ek()).Length.ToString());
                    break;
                case CYBERA.DType.Bin32:
                    uint bin = parameter.parData.ValueU32;
                    // Width is log2(max+1): max 255 gives 8 digits, and max 200 gives 7.65,
                    // truncated to 7. Adding 1ul widens to ulong, so uint.MaxValue yields 32
                    // instead of wrapping to 0.
                    double log2Val = Math.Log(parameter.parData.MaxValueU32 + 1ul, 2);
                    parValString = Convert.ToString((int)bin, 2).PadLeft((int)log2Val, '0');
                    break;
                case CYBERA.DType.I32:
                    parValString = parameter.parData.ValueI32.ToString();
                    break;
                case CYBERA.DType.F32:
                    parValString = FormatSingleDigits(parameter.parData.ValueF32, parameter.parData.DecimalDigits);
                    break;
                case CYBERA.DType.String:
                    parValString = parameter.parData.ValueString;
                    break;
                case CYBERA.DType.Bool:
                    parValString = parameter.parData.ValueBool.ToString();

                    break;
                case CYBERA.DType.Enum:
                    // Comparing the uint with the int Count widens both sides. Any ValueEnum at or
                    // past Count, or a null list, falls to GI with selIndex left at 0.
                    if (enumStrings != null && parameter.parData.ValueEnum < enumStrings.Count)
                    {
                        parValString = enumStrings[(int)parameter.parData.ValueEnum];
                        selIndex = parameter.parData.ValueEnum;
                    }
                    else
                    {
                        parValString = StringTable.GI();
                    }
                    break;
                case CYBERA.DType.Time:
                    uint sek = parameter.parData.ValueU32;
                    // Splits a count of seconds: 3725 gives minut 1, hours 2 and sek 5, which are
                    // passed to the format in that order.
                    uint minut = (sek / 3600);
                    sek %= 3600;
                    uint hours = sek / 60;
                    sek %= 60;
                    parValString = string.Format(StringTable.Gi(), minut, hours, sek);
                    break;
                case CYBERA.DType.GroupHeadline:
                    parValString = StringTable.I();
                    break;
            }

            return parValString;
        }

        // convert a parameter to string
        public static string FormatParameterSet(ParSet parSet, List<string> enumStrings, out uint selIndex)
        {
            // The nested initializer sets fields on the parData instance that the new Parameter
            // already holds, instead of assigning a new one. Only the listed value, limit and
            // digit fields are copied from parSet.
            return FormatParameter(new Parameter()
            {
                parData =
                {
                    DataType = parSet.DataType,
                    ValueU32 = parSet.ValueU32,
                    ValueI32 = parSet.ValueI32,
                    ValueF32 = parSet.ValueF32,
                    ValueString = parSet.ValueString,
                    ValueBool = parSet.ValueBool,
                    ValueEnum = parSet.ValueEnum,
                    MaxValueU32 = parSet.MaxValueU32,
                    MaxValueI32 = parSet.MaxValueI32,
                    MaxValueF32 = parSet.MaxValueF32,
                    DecimalDigits = parSet.DecimalDigits,
                }
            }, enumStrings, out selIndex);
        }
    }
}
