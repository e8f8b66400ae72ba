using System;

namespace CaldaNor
{
    /// <summary>
    /// Static class providing functions to convert between different units.
    /// Static methods throw or return a failed result for unknown units.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// This is the exponent limit where conversions results are truncated.
        /// <para>
        /// The MEA2100 hardware sets the sampling rates multiplicative.  So
        /// instead of multiplying by a rounded Hz value, which would produce
        /// slighlty skewed results, the conversion truncates all fractional
        /// parts that are below this value.
        /// </para>
        /// </summary>
        private const int ConversionTruncationExponentLimit = -12;


        //----------------------------------------
        // static class Convert

        /// <summary>
        /// Converts to a σ/exponent tuple that represents the decimal value
        /// by moving commas.
        /// </summary>
        /// <param name="val">A decimal value.</param>
        /// <param name="truncExp">do not convert decimal digits below
        /// this exponent</param>
        public static Tuple<long, int> DecimalFractionToLongExp(
            decimal val, int truncExp=int.MinValue)
        {
            // convert to positive value for easier handling
            decimal absval = System.Math.Abs(val);

            // we need an exponent
            int exp = 0;

            // normalize exponent such that digits right of decimal point are zero
            decimal normabs = absval;
            // Scales the absolute value by ten until no fractional digits remain, or until exp
            // reaches truncExp or the fixed limit of -12. Example: 1.25 becomes 125 with exp -2,
            // so 125 * 10^-2 gives back 1.25.
            while ((normabs - System.Math.Truncate(normabs) > 0) &&
                (exp > truncExp))
            {
                // Each step moves the decimal point one place right and lowers the exponent by
                // one, so normabs * 10^exp always equals absval.
                normabs = normabs * 10;
                exp--;
                // Digits below 10^-12 are always dropped, even if truncExp is lower. The cast
                // below then truncates whatever fraction remains.
                if (exp == Convert.ConversionTruncationExponentLimit)
                    break;
            }
            // convert to long such that the decimal value is re-created by: -> long * 10^exp
            long norm = Decimal.ToInt64(normabs);

            // back to original sign
            if (val >= new decimal(0, 0, 0, false, 1))
                return new Tuple<long, int>(norm, exp);
            else
                return new Tuple<long, int>(-norm, exp);
        }




        //----------------------------------------
        // static class Convert - Sampling rate

        /// <summary>
        /// Gets the sampling period in µs.
        /// </summary>
        public static Double GetSamplingPeriodInMicroSeconds(int sampleRate)
        {
            // The result is 1e6 divided by the rate in Hz, for example 20000 Hz gives 50 µs. This
            // is double division, so a rate of 0 yields infinity instead of throwing.
            return Convert.s2µsDbl / sampleRate;
        }

        /// <summary>
        /// Gets the sampling period in µs.
        /// </summary>
        public static Double GetSamplingPeriodInMicroSeconds(decimal sampleRate)
        {
            // Same as the int overload. The rate is cast to double first, so decimal precision is
            // lost before the division.
            return Convert.s2µsDbl / (Double)sampleRate;
        }

        /// <summary>
        /// Gets the samples per microsecond.
        /// </summary>
        public static Int64 GetSamplesPerMicroSecond(decimal microSecond, int sampleRate)
        {
            // The microseconds are turned into seconds, multiplied by the rate, and floored.
            // Example: 1000 µs at 20000 Hz gives 0.001 * 20000 = 20 samples. A partial sample is
            // always dropped.
            return (Int64)System.Math.Floor(Convert.µs2sDec * microSecond * sampleRate);
        }




        //----------------------------------------
        // static class Convert - Spatial/Temporal distance


        /// <summary>
        /// Converts a text to distance in µm.
        /// Throws an exception if the input can't be converted.
        /// </summary>
        public static int Distance(string value)
        {
            int distanceInµm;
            // The out value is only meaningful when the result is OK.
            var res = Convert.TryConvertDistance(value, out distanceInµm);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return distanceInµm;
        }

        /// <summary>
        /// Tries to convert text to distance in µm.
        /// </summary>
        public static ResultTuple TryConvertDistance(string value, out int distance)
        {
            var arr = value.Split(' ');
            if (arr.Length != 2)
            {
                distance = 0;
                return ResultTuple.CreateFailTuple("Convert.Distance: incorrect parameter");
            }
            if (!int.TryParse(arr[0], out distance))
                return ResultTuple.CreateFailTuple("Convert.Distance: incorrect parameter");

            // The parsed int is scaled by the unit factor. The result is in µm, for example "3 mm"
            // gives 3000.
            if (arr[1] == "µm")
                distance = distance * 1;
            else if (arr[1] == "mm")
                distance = distance * 1000;
            else if (arr[1] == "cm")
                distance = distance * 10000;
            else if (arr[1] == "m")
                distance = distance * 1000000;
            else
                return ResultTuple.CreateFailTuple("Convert.Distance: incorrect unit");

            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Converts a distance in µm to a string by using a maximum exponent
        /// that avoids fractional digits.
        /// </summary>
        public static string Distance(int v)
        {
            string distance;
            var res = Convert.TryConvertDistance(v, out distance);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return distance;
        }

        /// <summary>
        /// Converts a distance in µm to a string by using a maximum exponent
        /// that avoids fractional digits.
        /// </summary>
        public static ResultTuple TryConvertDistance(int v, out string distance)
        {
            int distanceInµm = v;
            // Zero has to be tested first, because 0 is divisible by every factor below and would
            // otherwise print as "0 m".
            if (distanceInµm == 0)
            {
                // in this case any unit will do
                distance = distanceInµm.ToString() + " µm";
            }
            // µm to m?
            else if (distanceInµm % 1000000 == 0)
            {
                // The largest unit that divides evenly wins: 2000000 µm gives "2 m", 20000 µm
                // gives "2 cm", 1500 µm stays "1500 µm". The sign is kept, so negative values
                // follow the same rule.
                distanceInµm = distanceInµm / 1000000;
                distance = distanceInµm.ToString() + " m";
            }
            // µm to cm?
            else if (distanceInµm % 10000 == 0)
            {
                distanceInµm = distanceInµm / 10000;
                distance = distanceInµm.ToString() + " cm";
            }
            // µm to mm?
            else if (distanceInµm % 1000 == 0)
            {
                distanceInµm = distanceInµm / 1000;
                distance = distanceInµm.ToString() + " mm";
            }
            // µm to µm?
            else
            {
                distance = distanceInµm.ToString() + " µm";
            }
            return ResultTuple.CreateOkTuple();
        }


        //----------------------------------------
        // static class Convert - Frequency


        /// <summary>
        /// Converts a text to frequency in Hz.
        /// </summary>
        public static int Frequency(string f)
        {
            int frequency;
            var res = Convert.TryConvertFrequency(f, out frequency);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return frequency;
        }

        /// <summary>
        /// Converts a text to frequency in Hz.
        /// </summary>
        public static ResultTuple TryConvertFrequency(string f, out int frequency)
        {
            // Failing paths after this may still report a value. TryParse sets it to 0 when the
            // number is invalid.
            frequency = -1;

            var arr = f.Split(' ');
            if (arr.Length != 2)
                return ResultTuple.CreateFailTuple("Convert.Frequency: incorrect parameter");

            if (!(int.TryParse(arr[0], out frequency)))
                return ResultTuple.CreateFailTuple("Convert.Frequency: incorrect parameter");

            // A value in Hz needs no scaling.
            if (arr[1] == "Hz")
                return ResultTuple.CreateOkTuple();
            else if (arr[1] == "kHz")
                frequency = frequency * 1000;
            else
                return ResultTuple.CreateFailTuple("Convert.Frequency: incorrect unit");

            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Converts a frequency in Hz to a string by using a maximum exponent
        /// that avoids fractional digits.
        /// </summary>
        public static string Frequency(int f)
        {
            string frequency;
            var res = Convert.TryConvertFrequency(f, out frequency);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return frequency;
        }

        /// <summary>
        /// Converts a frequency in Hz to a string by using a maximum exponent
        /// that avoids fractional digits.
        /// </summary>
        public static ResultTuple TryConvertFrequency(int f, out string frequency)
        {
            frequency = string.Empty;

            // Negative values, and values that kHz would give fractional digits (1500 Hz), are
            // printed in Hz.
            if (f < 1000 || (f < 1000000 && f % 1000 != 0))
                frequency = f.ToString() + " Hz";
            else if (f >= 1000 && f < 1000000)
            {
                // Values of 1000000 Hz and above always fail.
                int fOut = f / 1000;
                // kHz
                frequency = fOut.ToString() + " kHz";
            }
            else
                return ResultTuple.CreateFailTuple("Convert.Frequency: incorrect value");

            return ResultTuple.CreateOkTuple();
        }


        //----------------------------------------
        // static class Convert - Time


        /// <summary>
        /// Converts a text to a time in µs.
        /// Throws an exception if the input text can't be converted.
        /// </summary>
        public static long Time(string t)
        {
            long time;
            var res = Convert.TryConvertTime(t, out time);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return time;

        }

        /// <summary>
        /// Converts a text to a time in µs.
        /// Returns a failed result if the input text can't be converted.
        /// </summary>
        public static ResultTuple TryConvertTime(string t, out long time)
        {
            // The parsed value is multiplied by this at the end. The ± form describes a symmetric
            // range, so its full span is twice the given value, for example "± 5 ms" gives 10000
            // µs.
            int exp = 1; // factor applied to the value, doubled for ± values

            // Only "±" followed by a space is removed, so "±5 ms" is not treated as a ± value and
            // fails to split into two parts.
            if (t.Contains("± "))
            {
                t = t.Replace("± ", string.Empty);
                exp = 2;
            }

            // The text must be exactly a number and a unit separated by a single space. Leading,
            // trailing or doubled spaces give more than two parts and fail.
            var arr = t.Split(' ');
            if (arr.Length != 2)
            {
                time = 0;
                return ResultTuple.CreateFailTuple("Convert.Time: incorrect parameter");
            }
            // If parsing fails, TryParse leaves time at 0.
            if (!long.TryParse(arr[0], out time))
                return ResultTuple.CreateFailTuple("Convert.Time: incorrect parameter");

            if (arr[1] == "µs")
                time = time * 1;
            else if (arr[1] == "ms")
                time = time * 1000;
            else if (arr[1] == "s")
                time = time * 1000000;
            else if (arr[1] == "min")
                time = time * (60 * 1000000);
            else if (arr[1] == "h")
                time = time * (60L * 60 * 1000000);
            else
                return ResultTuple.CreateFailTuple("Convert.Time: incorrect unit");

            // The factor is applied after the unit scaling, so "± 1 s" gives 2000000 µs.
            time = time * exp;
            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Converts a time to a string by using maximum exponent such
        /// that no fractional digits arise.
        /// <para>
        /// Works with uneven time units if unit is given.
        /// Throws an exception if the input text can't be converted.
        /// </para>
        /// </summary>
        public static string Time(Int64 t)
        {
            string timeString;
            var res = Convert.TryConvertTime(t, out timeString);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return timeString;
        }

        /// <summary>
        /// Converts a time to a string by using maximum exponent such
        /// that no fractional digits arise.
        /// <para>
        /// Works with uneven time units if unit is given.
        /// </para>
        /// </summary>
        public static ResultTuple TryConvertTime(Int64 t, out string timeString)
        {
            Int64 storeT = t;

            // microsec only?
            if (storeT >= 0 && storeT < 1000)
                timeString = t.ToString() + " µs";
            // ms only?
            else
            {
                // try to shift out µs
                int exp = 0;
                // Divides by 1000 at most twice, µs to ms to s, and only while the value divides
                // evenly. Negative values never enter this loop, so they are always printed in µs.
                while (t >= 1000 && exp < 2)
                {
                    // µs to ms or ms to s
                    if (t % 1000 != 0)
                        break; // can't shift without getting fractional part
                    t = t / 1000;
                    exp++;
                }

                // below 1000 s
                timeString = string.Empty;
                // exp records how many factors of 1000 were removed, which selects the unit.
                if (exp == 0)
                    timeString = t.ToString() + " µs";
                else if (exp == 1)
                    timeString = t.ToString() + " ms";
                else if (exp == 2)
                {
                    // try shift seconds to min or h
                    exp = 0;
                    // Seconds are shifted to minutes and then hours only while they divide by 60.
                    // Example: 7200000000 µs becomes 7200 s, then 120 min, then 2 h. 90 s stays
                    // "90 s".
                    while (t >= 60 && exp < 2)
                    {
                        if (t % 60 != 0)
                            break; // can't shift without getting fractional part
                        t = t / 60;
                        exp++;
                    }

                    if (exp == 0)
                        timeString = t.ToString() + " s";
                    else if (exp == 1)
                        timeString = t.ToString() + " min";
                    else if (exp == 2)
                        timeString = t.ToString() + " h";
                }

            }

            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Converts a time to a string by using specific unit µs, ms, s, min.
        /// Throws an exception if the input text can't be converted.
        /// </summary>
        public static string Time(Int64 t, string unit)
        {
            string timeString;
            var res = Convert.TryConvertTime(t, unit, out timeString);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return timeString;
        }

        /// <summary>
        /// Converts a time to a string by using specific unit µs, ms, s, min.
        /// Returns a failed result if the unit is not supported.
        /// </summary>
        public static ResultTuple TryConvertTime(Int64 t, string unit, out string timeString)
        {
            timeString = string.Empty;
            if (unit == "µs")
                timeString = t.ToString() + " µs";
            else if (unit == "ms")
            {
                // Integer division truncates toward zero, so 1500 µs gives "1 ms" and -1500 µs
                // gives "-1 ms". The unit overloads do not reject a loss of precision.
                t = t / 1000;
                timeString = t.ToString() + " ms";
            }
            else if (unit == "s")
            {
                t = t / 1000000;
                timeString = t.ToString() + " s";
            }
            else if (unit == "min")
            {
                // 60 * 1000000 fits in int. The result is whole minutes, truncated.
                t = t / (60 * 1000000);
                timeString = t.ToString() + " min";
            }
            else
                return ResultTuple.CreateFailTuple("Convert.Time: unsupported unit");
            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Converts a text to a voltage in nV.
        /// Throws an exception if the input text can't be converted.
        /// </summary>
        public static long Voltage(string v, int exponent = Convert.ConversionTruncationExponentLimit + 3)
        {
            long voltage;
            var res = Convert.TryConvertVoltage(v, out voltage, exponent);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return voltage;
        }

        /// <summary>
        /// Converts a text to a voltage in nV.
        /// Returns a failed result if the input text can't be converted.
        /// </summary>
        public static ResultTuple TryConvertVoltage(string v, out long voltage, int exponent = Convert.ConversionTruncationExponentLimit + 3)
        {
            // The parsed value is multiplied by this at the end. The ± form doubles the value, as
            // it does for time.
            int exp = 1; // factor applied to the value, doubled for ± values

            if (v.Contains("± "))
            {
                v = v.Replace("± ", string.Empty);
                exp = 2;
            }

            var arr = v.Split(' ');
            if (arr.Length != 2)
            {
                voltage = 0;
                return ResultTuple.CreateFailTuple("Convert.Voltage: incorrect parameter");
            }
            // If the number can't be parsed, voltage is 0.
            if (!long.TryParse(arr[0], out voltage))
                return ResultTuple.CreateFailTuple("Convert.Voltage: incorrect parameter");

            // The result is an integer count of 10^exponent volts. With the default exponent -9
            // (nV), "5 mV" gives 5 * 10^6 = 5000000 and "5 pV" gives 5 * 10^-3, which the cast
            // truncates to 0. The factor is a double, so very large values lose precision before
            // the cast.
            if (arr[1] == "pV")
                voltage = (long)(voltage * System.Math.Pow(10, Convert.ConversionTruncationExponentLimit - exponent));
            else if (arr[1] == "nV")
                voltage = (long)(voltage * System.Math.Pow(10, -9 - exponent));
            else if (arr[1] == "µV")
                voltage = (long)(voltage * System.Math.Pow(10, -6 - exponent));
            else if (arr[1] == "mV")
                voltage = (long)(voltage * System.Math.Pow(10, -3 - exponent));
            else if (arr[1] == "V")
                voltage = (long)(voltage * System.Math.Pow(10, -exponent));
            else
                return ResultTuple.CreateFailTuple("Convert.Voltage: incorrect unit");

            // The ± doubling comes after unit scaling and truncation, so "± 1 pV" at nV resolution
            // still gives 0.
            voltage = voltage * exp;
            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Converts to string by using maximum exponent such that no fractional
        /// digits arise.
        /// Throws an exception if the input text can't be converted.
        /// </summary>
        public static string Voltage(Int64 v, int exponent = Convert.ConversionTruncationExponentLimit + 3)
        {
            string voltageString;
            var res = Convert.TryConvertVoltage(v, out voltageString, exponent);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return voltageString;
        }

        /// <summary>
        /// Converts to string by using maximum exponent such that no fractional
        /// digits arise.
        /// Returns a failed result if the exponent is not supported.
        /// </summary>
        public static ResultTuple TryConvertVoltage(Int64 v, out string voltageString, int exponent = Convert.ConversionTruncationExponentLimit + 3)
        {
            // C# % keeps the sign of the dividend, so -10 % 3 is -1, while multiples of 3 give 0.
            int exponentMod = exponent % 3; // -9 prefers "nV", -6 prefers "µV",
                                            // -3 prefers "mV", 0 prefers "V"
            
            if (exponentMod < 0)
            {
                // An exponent that is not a multiple of 3 is moved down to the next multiple of 3
                // below it. The value is scaled up to match. Example: exponent -10 becomes -12,
                // and v is multiplied by 10^2.
                v = v * (Int64) Math.Pow(10, 3 + exponent % 3);
                exponent = exponent - (3 + exponent % 3);
            }
            else if (exponent > 0)
            {
                // A positive exponent is folded into the value, so the rest of the method works in
                // whole volts.
                v = v * (Int64) Math.Pow(10, exponent);
                exponent = 0;
            }
            
            Int64 norm = v;
            int divCnt = 0;
            // Divides by 1000 only while the value divides evenly, and never beyond whole volts,
            // since -exponent/3 is the number of steps up to V. Example: 5000000 at exponent -9
            // takes two steps and gives excess -3, which is "5 mV".
            while (System.Math.Abs(norm) >= 1000 && divCnt < -exponent/3)
            {
                // µV to mV or mV to V
                if (norm % 1000 != 0)
                    break; // can't shift without getting fractional part
                norm = norm / 1000;
                divCnt++;
            }
            // excess is the decimal exponent of norm after the shifts. It is always a multiple of
            // 3 and at most 0.
            int excess = exponent + 3 * divCnt;

            // Values finer than pV can't be written, so an exponent below -12 fails unless
            // shifting brings it up to -12.
            if (excess < Convert.ConversionTruncationExponentLimit)
            {
                voltageString = "";
                return ResultTuple.CreateFailTuple("Convert.Voltage: unsupported exponent");
            }
            else if (excess == Convert.ConversionTruncationExponentLimit)
                voltageString = norm.ToString() + " pV";
            else if (excess == -9)
                voltageString = norm.ToString() + " nV";
            else if (excess == -6)
                voltageString = norm.ToString() + " µV";
            else if (excess == -3)
                voltageString = norm.ToString() + " mV";
            else
                voltageString = norm.ToString() + " V";
            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Converts a voltage in nV to a string with unit.
        /// Throws an exception if the input text can't be converted.
        /// </summary>
        public static string Voltage(Int64 v, string unit, int exponent = Convert.ConversionTruncationExponentLimit + 3)
        {
            string voltageString;
            var res = Convert.TryConvertVoltage(v, unit, out voltageString, exponent);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return voltageString;
        }

        /// <summary>
        /// Converts a voltage in nV to a string with unit.
        /// Returns a failed result if the unit is not supported.
        /// </summary>
        public static ResultTuple TryConvertVoltage(Int64 v, string unit, out string voltageString, int exponent = Convert.ConversionTruncationExponentLimit + 3)
        {
            // The value is in units of 10^exponent V, nV by default. It is rescaled to the
            // requested unit through a double, and the cast truncates toward zero. Example:
            // 1500000 nV as "mV" gives 1.5, which prints "1 mV".
            Int64 norm = v;
            voltageString = string.Empty;
           
            if (unit == "pV")
            {
                norm = (Int64)(norm * Math.Pow(10, exponent - Convert.ConversionTruncationExponentLimit));
                voltageString = norm.ToString() + " pV";
            }
            else if (unit == "nV")
            {
                norm = (Int64)(norm * Math.Pow(10, exponent - -9));
                voltageString = norm.ToString() + " nV";
            }
            else if (unit == "µV")
            {
                norm = (Int64)(norm * Math.Pow(10, exponent - -6));
                voltageString = norm.ToString() + " µV";
            }
             else if (unit == "mV")
            {
                norm = (Int64)(norm * Math.Pow(10, exponent - -3));
                voltageString = norm.ToString() + " mV";
            }
            else if (unit == "V")
            {
                norm = (Int64)(norm * Math.Pow(10, exponent - 0));
                voltageString = norm.ToString() + " V";
            }
            else
                return ResultTuple.CreateFailTuple("Convert.Voltage: unsupported unit");

            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Converts a text to a resistance in Ohm.
        /// Throws an exception if the input text can't be converted.
        /// </summary>
        public static long Resistance(string resistance)
        {
            long resistanceInOhm;
            var res = Convert.TryConvertResistance(resistance, out resistanceInOhm);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return resistanceInOhm;
        }

        /// <summary>
        /// Converts a text to a resistance in Ohm.
        /// Returns a failed result if the input text can't be converted.
        /// </summary>
        public static ResultTuple TryConvertResistance(string resistance, out long resistanceInOhm)
        {
            // The multiplier for the ± form, as for time and voltage.
            int expResistance = 1; // factor applied to the value, doubled for ± values

            if (resistance.Contains("± "))
            {
                // Unlike time and voltage, only the "±" sign is removed here. The space that
                // followed it is left at the start and removed by Trim below.
                resistance = resistance.Replace("±", string.Empty);
                expResistance = 2;
            }

            resistance = resistance.Trim();

            var arr = resistance.Split(' ');

            if (arr.Length != 2)
            {
                resistanceInOhm = 0;
                return ResultTuple.CreateFailTuple("Convert.Resistance: incorrect parameter");
            }

            if (!(long.TryParse(arr[0], out resistanceInOhm)))
                return ResultTuple.CreateFailTuple("Convert.Resistance: incorrect parameter");

            // Both units apply the ± factor. "± 2 kOhm" gives 4000 Ohm.
            if (arr[1] == "Ohm")
                resistanceInOhm = resistanceInOhm * expResistance;
            else if (arr[1] == "kOhm")
                resistanceInOhm = resistanceInOhm * 1000 * expResistance;
            else
                return ResultTuple.CreateFailTuple("Convert.Resistance: incorrect unit");

            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Converts a resistance in Ohm to a string with Ohm, kOhm as unit.
        /// Throws an exception if the input text can't be converted.
        /// </summary>
        public static string Resistance(Int64 resistance)
        {
            string resistanceString;
            var res = Convert.TryConvertResistance(resistance, out resistanceString);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return resistanceString;
        }

        /// <summary>
        /// Converts a resistance in Ohm to a string with Ohm, kOhm as unit.
        /// Returns a failed result if the value can't be converted.
        /// </summary>
        public static ResultTuple TryConvertResistance(Int64 resistance, out string resistanceString)
        {
            // Negative values also take this branch and are printed in Ohm.
            if (resistance < 1000)
                resistanceString = String.Format("{0} Ohm", resistance);
            else if (resistance >= 1000 && resistance < 1000 * 1000)
                resistanceString = string.Format("{0} kOhm",
                    (Int64)System.Math.Round((resistance / 1000.0), MidpointRounding.AwayFromZero));
            else
            {
                resistanceString = string.Empty;
                return ResultTuple.CreateFailTuple("Convert.Resistance: incorrect value");
            }
            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Converts a resistance in Ohm to a string with given unit.
        /// Throws an exception if the input text can't be converted.
        /// </summary>
        public static string Resistance(Int64 resistance, string unit)
        {
            string resistanceString;
            var res = Convert.TryConvertResistance(resistance, unit, out resistanceString);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return resistanceString;
        }

        /// <summary>
        /// Converts a resistance in Ohm to a string with given unit.
        /// Returns a failed result if the unit is not supported.
        /// </summary>
        public static ResultTuple TryConvertResistance(Int64 resistance, string unit, out string resistanceString)
        {
            if (unit == "Ohm")
                resistanceString = resistance.ToString() + " Ohm";
            else if (unit == "kOhm")
                resistanceString = ((Int64)System.Math.Round(resistance / 1000.0)).ToString()
                    + " kOhm";
            else
            {
                resistanceString = string.Empty;
                return ResultTuple.CreateFailTuple("Convert.Resistance: unsupported unit");
            }
            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Converts a text to a stimuli dose in pico-mole.
        /// Throws an exception if the input text can't be converted.
        /// </summary>
        public static long Dose(string dose)
        {
            long doseInPicoMole;
            var res = Convert.TryConvertDose(dose, out doseInPicoMole);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return doseInPicoMole;
        }

        /// <summary>
        /// Converts a text to a stimuli dose in pico-mole.
        /// Returns a failed result if the input text can't be converted.
        /// </summary>
        public static ResultTuple TryConvertDose(string dose, out long doseInPicoMole)
        {
            var arr = dose.Split(' ');
            if (arr.Length != 2)
            {
                doseInPicoMole = 0;
                return ResultTuple.CreateFailTuple("Convert.Dose: incorrect parameter");
            }
            if (!long.TryParse(arr[0], out doseInPicoMole))
                return ResultTuple.CreateFailTuple("Convert.Dose: incorrect parameter");

            // The parsed value is scaled to pico-mole, for example "2 µM" gives 2000000.
            if (arr[1] == "pM")
                doseInPicoMole = doseInPicoMole * 1;
            else if (arr[1] == "nM")
                doseInPicoMole = doseInPicoMole * 1000;
            else if (arr[1] == "µM")
                doseInPicoMole = doseInPicoMole * 1000000;
            else if (arr[1] == "mM")
                doseInPicoMole = doseInPicoMole * 1000000000;
            else
                return ResultTuple.CreateFailTuple("Convert.Dose: incorrect unit");

            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Converts a stimuli dose in pico-mole to a string.
        /// Throws an exception if the input text can't be converted.
        /// </summary>
        public static string Dose(Int64 v)
        {
            String doseString;
            var res = Convert.TryConvertDose(v, out doseString);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return doseString;
        }

        /// <summary>
        /// Converts a stimuli dose in pico-mole to a string.
        /// </summary>
        public static ResultTuple TryConvertDose(Int64 doseInPicoMole, out string doseString)
        {
            Int64 storeDose = doseInPicoMole;

            // pico-mole only?
            if (storeDose >= 0 && storeDose < 1000)
                doseString = doseInPicoMole.ToString() + " pM";
            // nM, µM or mM?
            else
            {
                // try to shift out pM
                int exp = 0;
                // Uses Abs, so negative doses are shifted too, unlike time. Up to three steps: pM
                // to nM to µM to mM. Example: 5000000 gives "5 µM", 5500 stays "5500 pM".
                while (System.Math.Abs(doseInPicoMole) >= 1000 && exp < 3)
                {
                    // pM to nM or mM
                    if (doseInPicoMole % 1000 != 0)
                        break; // can't shift without getting fractional part
                    doseInPicoMole = doseInPicoMole / 1000;
                    exp++;
                }

                doseString = string.Empty;
                if (exp == 0)
                    doseString = doseInPicoMole.ToString() + " pM";
                else if (exp == 1)
                    doseString = doseInPicoMole.ToString() + " nM";
                else if (exp == 2)
                    doseString = doseInPicoMole.ToString() + " µM";
                else if (exp == 3)
                    doseString = doseInPicoMole.ToString() + " mM";
            }

            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Converts a text to a volume in nl.
        /// Throws an exception if the input text can't be converted.
        /// </summary>
        public static long Volume(string volume)
        {
            long volumeInNanoLiter;
            var res = Convert.TryConvertVolume(volume, out volumeInNanoLiter);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return volumeInNanoLiter;
        }

        /// <summary>
        /// Converts a text to a volume in nl.
        /// Returns a failed result if the input text can't be converted.
        /// </summary>
        public static ResultTuple TryConvertVolume(string volume, out long volumeInNanoLiter)
        {
            var arr = volume.Split(' ');
            if (arr.Length != 2)
            {
                volumeInNanoLiter = 0;
                return ResultTuple.CreateFailTuple("Convert.Volume: incorrect parameter");
            }
            if (!long.TryParse(arr[0], out volumeInNanoLiter))
                return ResultTuple.CreateFailTuple("Convert.Volume: incorrect parameter");

            // "µl" must match exactly. "ul" is also accepted in any case, for input without the µ
            // sign.
            if (arr[1] == "nl")
                volumeInNanoLiter = volumeInNanoLiter * 1;
            else if ((arr[1] == "µl") || (arr[1].ToLower() == "ul"))
                volumeInNanoLiter = volumeInNanoLiter * 1000;
            else if (arr[1] == "ml")
                volumeInNanoLiter = volumeInNanoLiter * 1000000;
            else if (arr[1] == "l")
                volumeInNanoLiter = volumeInNanoLiter * 1000000000;
            else
                return ResultTuple.CreateFailTuple("Convert.Volume: incorrect unit");

            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Converts a volume in nl to a string.
        /// Throws an exception if the input text can't be converted.
        /// </summary>
        public static string Volume(Int64 v)
        {
            String volumeString;
            var res = Convert.TryConvertVolume(v, out volumeString);
            if (!res.IsOK())
                throw new System.ArgumentException(res.Message);
            return volumeString;
        }

        /// <summary>
        /// Converts a volume in nl to a string.
        /// </summary>
        public static ResultTuple TryConvertVolume(Int64 volumeInNanoLiter, out string volumeString)
        {
            Int64 storeV = volumeInNanoLiter;

            // nano-liter only?
            if (storeV >= 0 && storeV < 1000)
                volumeString = volumeInNanoLiter.ToString() + " nl";
            // ml etc. only?
            else
            {
                // try to shift out nl
                int exp = 0;
                // Same scheme as dose: up to three factors of 1000, nl to µl to ml to l, only
                // while the division is exact. Example: 2000000 nl gives "2 ml".
                while (System.Math.Abs(volumeInNanoLiter) >= 1000 && exp < 3)
                {
                    // nl to μl or ml
                    if (volumeInNanoLiter % 1000 != 0)
                        break; // can't shift without getting fractional part
                    volumeInNanoLiter = volumeInNanoLiter / 1000;
                    exp++;
                }

                volumeString = string.Empty;
                if (exp == 0)
                    volumeString = volumeInNanoLiter.ToString() + " nl";
                else if (exp == 1)
                    volumeString = volumeInNanoLiter.ToString() + " µl";
                else if (exp == 2)
                    volumeString = volumeInNanoLiter.ToString() + " ml";
                else if (exp == 3)
                    volumeString = volumeInNanoLiter.ToString() + " l";
            }

            return ResultTuple.CreateOkTuple();
        }

        //----------------------------------------
        // static class Convert.Factors

        /// <summary>
        /// Sectional accuracy factors to convert time units.
        /// <para>
        /// Usage example: DotNetTicks = (µs * µs2DotNetTick) + (ns * ns2DotNetTick);
        /// </para>
        /// </summary>
        public const decimal s2nsDec = 1000000000.0M;
        /// <summary>
        /// Minutes per hour and seconds per minute, as used by the time formatting.
        /// </summary>
        public const long h2min = 60;
        public const long min2s = 60;
        /// <summary>
        /// The seconds to nanoseconds in Double.
        /// </summary>
        public const Double s2nsDbl = 1e+9;
        /// <summary>
        /// The seconds to nanoseconds in Long integer type.
        /// </summary>
        public const long s2ns = 1000000000L;
        /// <summary>
        /// Each time factor comes in decimal, double and long form, so callers can stay in one
        /// numeric type.
        /// </summary>
        public const decimal s2µsDec = 1000000.0M;
        /// <summary>
        /// The seconds to microseconds in Double.
        /// </summary>
        public const Double s2µsDbl = 1e+6;
        /// <summary>
        /// The seconds to microseconds in Long integer type.
        /// </summary>
        public const long s2µs = 1000000L;
        public const decimal s2msDec = 1000.0M; 
        /// <summary>
        /// The seconds to millisecond in Double.
        /// </summary>
        public const Double s2msDbl = 1000.0;
        /// <summary>
        /// The seconds to milliseconds in Long integer type.
        /// </summary>
        public const long s2ms = 1000L;
        public const decimal ms2nsDec = 1000000.0M;
        /// <summary>
        /// The milliseconds to nanoseconds in Double.
        /// </summary>
        public const Double ms2nsDbl = 1.0e+6;
        /// <summary>
        /// The milliseconds to nanoseconds in Long integer type.
        /// </summary>
        public const long ms2ns = 1000000L;
        public const decimal ms2µsDec = 1000.0M; 
        /// <summary>
        /// The milliseconds to microseconds in Double.
        /// </summary>
        public const Double ms2µsDbl = 1000.0;
        /// <summary>
        /// The milliseconds to microseconds in Long integer type.
        /// </summary>
        public const long ms2µs = 1000L;
        public const decimal µs2nsDec = 1000.0M;
        /// <summary>
        /// The microseconds to nanoseconds in Double.
        /// </summary>
        public const Double µs2nsDbl = 1.0e+3;
        /// <summary>
        /// The microseconds to nanoseconds in Long integer type.
        /// </summary>
        public const long µs2ns = 1000L;
        /// <summary>
        /// A decimal factor, so microsecond values convert to seconds without binary rounding.
        /// Example: 1000 µs gives 0.001 s.
        /// </summary>
        public const decimal µs2sDec = 0.000001M;
        public const decimal µs2msDec = 0.001M;
        /// <summary>
        /// One .NET tick is 100 ns, so there are 10 ticks per µs.
        /// </summary>
        public const long µs2DotNetTick = 10;
        /// <summary>
        /// The seconds to DotNet ticks in Long integer type.
        /// </summary>
        public const long DotNetTick = µs2DotNetTick * s2µs;
        /// <summary>
        /// The microseconds to seconds in Double.
        /// </summary>
        public const Double µs2s = 1.0e-6;
        /// <summary>
        /// The microseconds to milliseconds in Double.
        /// </summary>
        public const Double µs2ms = 1.0e-3;
        /// <summary>
        /// The nanovolts to volts in Double.
        /// </summary>
        public const Double nV2V = 1e-9;
        /// <summary>
        /// The nanovolts to millivolts in Double.
        /// </summary>
        public const Double nV2mV = 1e-6;
        /// <summary>
        /// The nanovolts to microvolts in Double.
        /// </summary>
        public const Double nV2µV = 1e-3;
        /// <summary>
        /// The volts to nanovolts in Long integer type.
        /// </summary>
        public const long V2nV = 1000000000L;
        /// <summary>
        /// The millivolts to nanovolts in Long integer type.
        /// </summary>
        public const long mV2nV = 1000000L;
        /// <summary>
        /// The microvolts to nanovolts in Long integer type.
        /// </summary>
        public const long µV2nV = 1000L;
        /// <summary>
        /// The picovolts to volts in Double.
        /// </summary>
        public const Double pV2V = 1e-12;
        /// <summary>
        /// The picovolts to millivolts in Double.
        /// </summary>
        public const Double pV2mV = 1e-9;
        /// <summary>
        /// The picovolts to microvolts in Double.
        /// </summary>
        public const Double pV2µV = 1e-6;
        /// <summary>
        /// The picovolts to nanovolts in Double.
        /// </summary>
        public const Double pV2nV = 1e-3;
        /// <summary>
        /// The volts to picovolts in Long integer type.
        /// </summary>
        public const long V2pV = 1000000000000L;
        /// <summary>
        /// The millivolts to picovolts in Long integer type.
        /// </summary>
        public const long mV2pV = 1000000000L;
        /// <summary>
        /// The microvolts to picovolts in Long integer type.
        /// </summary>
        public const long µV2pV = 1000000L;
        /// <summary>
        /// The nanovolts to picovolts in Long integer type.
        /// </summary>
        public const long nV2pV = 1000L;
        /// <summary>
        /// Decimal twins of the long factors below, for exact arithmetic with decimal values.
        /// </summary>
        public const decimal V2PicoVDec = 1000000000000.0M;
        /// <summary>
        /// The volts to picovolts in Long integer type.
        /// </summary>
        public const long V2PicoV = 1000000000000L;
        public const decimal MilliV2PicoVDec = 1000000000.0M;
        /// <summary>
        /// The millivolts to picovolts in Long integer type.
        /// </summary>
        public const long MilliV2PicoV = 1000000000L;
        public const decimal MicroV2PicoVDec = 1000000.0M;
        /// <summary>
        /// The microvolts to picovolts in Long integer type.
        /// </summary>
        public const long MicroV2PicoV = 1000000L;
        public const decimal NanoV2PicoVDec = 1000;
        /// <summary>
        /// The nanovolts to picovolts in Long integer type.
        /// </summary>
        public const long NanoV2PicoV = 1000L;
        /// <summary>
        /// Gain values are stored in thousandths. Example: 1500 mGain * 0.001 = 1.5.
        /// </summary>
        public const decimal mGain2GainDec = 0.001M;
        /// <summary>
        /// The Gain2mGain Int32 conversion factor
        /// mGain = Gain * Gain2mGain
        /// </summary>
        public const int Gain2mGainI = 1000;
        /// <summary>
        /// The milli Gain to Gain.
        /// </summary>
        public const Double mGain2Gain = 1e-3;
        /// <summary>
        /// The Gain to milliGain.
        /// </summary>
        public const long Gain2mGain = 1000L;
        /// <summary>
        /// The kiloOhm to Ohm.
        /// </summary>
        public const long kOhm2Ohm = 1000L;
        /// <summary>
        /// The Ohm to kiloOhm.
        /// </summary>
        public const Double ohm2kOhm = 1e-3;
    }
    //----------------------------------------
    // static class Convert
}
