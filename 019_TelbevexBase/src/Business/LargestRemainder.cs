using System.Collections.Generic;

namespace Telbevex.Base.Business;

/// <summary>
/// Proportions that are whole numbers and still total 100.
///
/// Rounding each value on its own does not guarantee that — 33.3, 33.3 and 33.3
/// round to 33, 33 and 33, which is 99.
///
/// Where nothing adds to anything it is explicitly all zeros rather than a
/// crash, so callers can render an empty bar.
/// </summary>
public static class LargestRemainder
{
    public static int[] Percentages(IReadOnlyList<double> values)
    {
        var result = new int[values.Count];

        if (values.Count == 0)
            return result;

        double total = 0;
        for (int i = 0; i < values.Count; i++)
            total += values[i];

        if (total <= 0)
            return result;

        var remainders = new double[values.Count];

        int sum = 0;
        for (int i = 0; i < values.Count; i++)
        {
            // Zero and negative values keep 0 and a remainder of 0, but the correction loop below
            // can still pick them.
            if (values[i] <= 0)
                continue;

            // Each positive value's share of 100 before rounding; with 1, 1 and 1 each is 33.33,
            // rounds to 33 with remainder 0.33.
            double exact = values[i] / total * 100;
            result[i]     = (int)System.Math.Round(exact, 0);
            remainders[i] = exact - result[i];
            sum          += result[i];
        }

        // Every share can round down to 0 with many small values; the loop below then hands out
        // all 100 units. Only a total that is not finite leaves nothing sensible to hand out.
        if (sum == 0 && !double.IsFinite(total))
            return new int[values.Count];

        // Hand out the shortfall (or claw back the excess) one unit at a time, to
        // whichever value had lost the most precision. Each unit is removed before
        // the next is chosen, so it cannot be given twice.
        while (sum != 100)
        {
            if (sum < 100)
            {
                int i = IndexOfMax(remainders);
                result[i]++;
                remainders[i]--;
                sum++;
            }
            else
            {
                int i = IndexOfMin(remainders);
                result[i]--;
                remainders[i]++;
                sum--;
            }
        }

        return result;
    }

    private static int IndexOfMax(double[] values)
    {
        int best = 0;
        // Strict comparison keeps the earliest index on ties, so results are stable for equal
        // remainders.
        for (int i = 1; i < values.Length; i++)
            if (values[i] > values[best])
                best = i;
        return best;
    }

    private static int IndexOfMin(double[] values)
    {
        int best = 0;
        for (int i = 1; i < values.Length; i++)
            if (values[i] < values[best])
                best = i;
        return best;
    }
}
