using System;
using System.Collections.Generic;

namespace Wpf_SelvaVio.Intermodulation
{
    /// <summary>
    /// Third-order intermodulation check of a set of solutions: products 2f1-f2 (two transmitters)
    /// and f1+f2-f3 (three transmitters) that fall closer than Spread_Ch32 / Spread_Ch33 to
    /// another solution are conflicts of that solution. All values in the same unit as the solutions.
    /// </summary>
    public class Intermodulation
    {
        public class Conflict
        {
            public double F1 { get; private set; }
            public double F2 { get; private set; }
            /// <summary>
            /// Third transmitter of an f1+f2-f3 product; NaN for a 2f1-f2 product.
            /// </summary>
            public double F3 { get; private set; }
            public double Product { get; private set; }
            public double Distance { get; private set; }
            public bool IsThreeTx { get { return !double.IsNaN(F3); } }

            public Conflict(double f1, double f2, double f3, double product, double distance)
            {
                F1 = f1;
                F2 = f2;
                F3 = f3;
                Product = product;
                Distance = distance;
            }

            public override string ToString()
            {
                return IsThreeTx ? $"{F1} + {F2} - {F3} = {Product} ({Distance})" : $"2 x {F1} - {F2} = {Product} ({Distance})";
            }
        }

        private readonly List<double> _solutions = new List<double>();

        public double Spread_Ch32 { get; set; }
        public double Spread_Ch33 { get; set; }

        public void AddSolution(double freq)
        {
            _solutions.Add(freq);
        }

        /// <summary>
        /// Every solution is a key; its list holds the products that hit it (empty when clean).
        /// </summary>
        public Dictionary<double, List<Conflict>> CalcConflicts2()
        {
            var sol = new List<double>(_solutions);
            sol.Sort();
            var result = new Dictionary<double, List<Conflict>>();
            foreach (double f in sol)
                result[f] = new List<Conflict>();
            int n = sol.Count;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    if (j == i)
                        continue;
                    AddHits(sol, result, 2 * sol[i] - sol[j], Spread_Ch32, sol[i], sol[j], double.NaN, i, j, -1);
                    if (j < i)
                        continue;
                    for (int k = 0; k < n; k++)
                    {
                        if (k != i && k != j)
                            AddHits(sol, result, sol[i] + sol[j] - sol[k], Spread_Ch33, sol[i], sol[j], sol[k], i, j, k);
                    }
                }
            }
            return result;
        }

        private static void AddHits(List<double> sol, Dictionary<double, List<Conflict>> result, double product, double spread,
            double f1, double f2, double f3, int i, int j, int k)
        {
            int idx = sol.BinarySearch(product - spread);
            if (idx < 0)
                idx = ~idx;
            for (; idx < sol.Count && sol[idx] < product + spread; idx++)
            {
                double distance = Math.Abs(sol[idx] - product);
                if (idx == i || idx == j || idx == k || distance >= spread)
                    continue;
                result[sol[idx]].Add(new Conflict(f1, f2, f3, product, distance));
            }
        }
    }
}
