/*
 * Holds scatter payout settings and supplies helpers for fixed-width text and for a counter that
 * steps through digit combinations, one digit per position. ScatterPay is a serializable record of
 * a scatter win: how many scatters, the pay, the free spins and two multipliers. The ClassExt
 * helpers build .NET composite format strings from a field width, and the array joiners reuse
 * them. ComboCounter keeps a list of digits and advances it like an odometer.
 */
using System;
using System.Linq;

namespace Mirelix
{
    // 配当倍率　あたりの種類　フリースピン数　
    [Serializable]
    public class ScatterPay
    {
        public int scattersCount;
        public int pay;
        public int freeSpins;
        public UnityEngine.Events.UnityEvent WinEvent;

        public int payMult = 1;
        public int freeSpinsMult = 1;

        /// <summary>
        /// Sets the defaults: a win needs 3 scatters, pays nothing, grants no free spins, and both
        /// multipliers are 1.
        /// </summary>
        public ScatterPay()
        {
            payMult = 1;
            freeSpinsMult = 1;
            scattersCount = 3;
            pay = 0;
            freeSpins = 0;
        }
    }

    public static class ClassExt
    {
        public enum FieldAllign
        {
            Left, Right, Center
        }
        public static string ToString(this float fNumber, string format, int field)
        {
            // Builds a composite format such as "{0,8:F2}" for field 8 and format "F2", which
            // right-aligns the number in 8 characters; a negative field left-aligns it, and a
            // longer result is never cut.
            return string.Format("{0," + field.ToString() + ":" + format + "}", fNumber);
        }

        public static string ToString(this string s, int field)
        {
            return string.Format("{0," + field.ToString() + "}", s);
        }

        public static string ToString(this string s, int field, FieldAllign fAllign)
        {
            int ln = s.Length;
            // Text as wide as the field or wider comes back unchanged, because alignment never
            // truncates.
            if (ln >= field) return string.Format("{0," + field.ToString() + "}", s);

            if (fAllign == FieldAllign.Center)
            {
                // With odd padding the extra character goes on the right: "ab" in a field of 7
                // gives f1 = 2, f2 = 3 and "**ab***".
                int f1 = (field - ln) / 2;
                int f2 = (field - ln) - f1;

                string s1 = new string('*', f1);
                string s2 = new string('*', f2);

                return string.Concat(s1, s, s2);
            }

            if (fAllign == FieldAllign.Left)
            {
                // Left alignment pads the right side with '*' rather than with spaces.
                int f3 = (field - ln);
                string s3 = new string('*', f3);

                return string.Concat(s, s3);
            }

            // Right, and any other value, pads on the left with spaces, not '*'.
            return string.Format("{0," + field.ToString() + "}", s);
        }

#pragma warning disable IDE0051 // 使用されていないプライベート メンバーを削除

        /// <summary>
        /// Puts a space after every element, so the result ends in a space and is empty for an
        /// empty array.
        /// </summary>
        static string ToStrings<T>(T[] a)
        {
            string s = "";
            for (int i = 0; i < a.Length; i++)
            {
                s += a[i].ToString();
                s += " ";
            }

            return s;
        }

        static string ToStrings(float[] a, string format, int field)
        {
            string s = "";
            for (int i = 0; i < a.Length; i++)
            {
                s += a[i].ToString(format, field);
                s += " ";
            }

            return s;
        }

        static string ToStrings(string[] a, int field, FieldAllign allign)
        {
            string s = "";
            for (int i = 0; i < a.Length; i++)
            {
                s += a[i].ToString(field, allign);
                s += " ";
            }

            return s;
        }

        /// <summary>
        /// Multiplies element by element; arrays of different lengths give null.
        /// </summary>
        static float[] Mul(float[] a, float[] b)
        {
            if (a.Length != b.Length)
            {
                return null;
            }

            float[] c = new float[a.Length];
            for (int i = 0; i < c.Length; i++)
            {
                c[i] = a[i] * b[i];
            }

            return c;
        }

#pragma warning restore IDE0051 // 使用されていないプライベート メンバーを削除

    }

    public class ComboCounter
    {
        public System.Collections.Generic.List<int> combo;

        System.Collections.Generic.List<byte> counterSizes;

        public System.Collections.Generic.List<int> positions;

        ///counterSizes - массив с размером каждого счетчика ( массив перебираемых значений ) . Для одинаковых элементов соответственно одно число и т.д.
        public ComboCounter(System.Collections.Generic.List<int> positions)
        {
            this.positions = positions;

            // Every position gets a counter size of 1, so each digit only ever takes 0 or 1.
            counterSizes = GetComboCountsForSymbols();

            // The combo starts at all zeros, which is already the first combination before any
            // call to NextCombo.
            combo = new System.Collections.Generic.List<int>(counterSizes.Count);

            for (int i = 0; i < counterSizes.Count; i++)
            {
                combo.Add(0);
            }
        }

        private System.Collections.Generic.List<byte> GetComboCountsForSymbols()
        {
            System.Collections.Generic.List<byte> counters = new System.Collections.Generic.List<byte>();
            foreach (int pos in positions)
            {
                counters.Add(1);
            }

            return counters;
        }

        bool Next()
        {
            // Finds the rightmost digit that can still rise, increments it and resets every digit
            // to its right to 0. With two positions the order is [0,0], [0,1], [1,0], [1,1]; after
            // that no digit can rise and false is returned. An empty list returns false at once.
            for (int i = counterSizes.Count - 1; i >= 0; i--)
            {
                if (combo[i] < counterSizes[i])
                {
                    combo[i]++;

                    if (i != counterSizes.Count - 1)
                    {
                        for (int c = i + 1; c < counterSizes.Count; c++)
                        {
                            combo[c] = 0;
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        public bool NextCombo()
        {
            if (Next())
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
