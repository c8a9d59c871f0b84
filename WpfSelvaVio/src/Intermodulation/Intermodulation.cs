using System;
using System.Collections.Generic;
using System.Linq;
using Wpf_SelvaVio.Frequency_Tool;
using Wpf_SelvaVio.Intermodulation.Models;

namespace Wpf_SelvaVio.Intermodulation
{
    /// <summary>
    /// Third-order intermodulation check of a set of solutions: products 2f1-f2 (two transmitters)
    /// and f1+f2-f3 (three transmitters) that fall closer than Spread_Ch32 / Spread_Ch33 to
    /// another solution are conflicts of that solution. All values in the same unit as the solutions.
    /// CalcSolutions finds new solutions free of those conflicts; it works in kHz, the unit of the
    /// spreads and spacings of IInterModulationData.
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

        /// <summary>
        /// Width of the MCR54 input filter: the solutions of one MCR54 lie within it.
        /// </summary>
        public const double MCR54_INPUT_BW_KHZ = 32000;

        private readonly List<double> _solutions = new List<double>();
        private readonly List<double> _avoided = new List<double>();

        public double Spread_Ch32 { get; set; }
        public double Spread_Ch33 { get; set; }

        /// <summary>
        /// Least distance between two solutions.
        /// </summary>
        public double CarrierSpacing { get; set; }

        /// <summary>
        /// Least distance of a solution from an avoided frequency.
        /// </summary>
        public double AvoidCarrier { get; set; }

        /// <summary>
        /// Level of the loaded scan at a frequency (kHz), null where the scan has none; a frequency
        /// whose level lies above ExclusionThreshold is no solution. Null: no scan.
        /// </summary>
        public Func<double, double?> ScanLevel { get; set; }

        /// <summary>
        /// The scan's exclusion threshold, in the unit of ScanLevel.
        /// </summary>
        public double ExclusionThreshold { get; set; }

        public void AddSolution(double freq)
        {
            _solutions.Add(freq);
        }

        /// <summary>
        /// A frequency no solution may come closer to than AvoidCarrier.
        /// </summary>
        public void AddAvoided(double freq)
        {
            _avoided.Add(freq);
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

        /// <summary>
        /// Finds count new solutions (kHz) on multiples of stepKHz inside rangesKHz (ends included),
        /// not where the scan lies above the exclusion threshold, each at least CarrierSpacing from the others and from the solutions already added (which
        /// stay fixed and are not returned), AvoidCarrier from the avoided frequencies, and such that
        /// CalcConflicts2 finds no conflict in the whole set. Candidates are taken from the lowest
        /// frequency up. With the MCR54_32MHz profile the solutions come in groups of groupSize, one
        /// group an MCR54, each within MCR54_INPUT_BW_KHZ; a group that does not fit is started
        /// again from the next frequency. When the ranges hold no more, fewer are returned.
        /// </summary>
        public SolutionsCalculation CalcSolutions(DeviceConstraint profile, List<RangeFreq> rangesKHz, double stepKHz, int count, int groupSize)
        {
            bool grouped = profile == DeviceConstraint.MCR54_32MHz && groupSize > 0;
            int groups = grouped ? count / groupSize : 1;
            int size = grouped ? groupSize : count;
            var search = new SolutionSearch(this, rangesKHz, stepKHz);
            var found = new List<FrequencySolution>();

            for (int g = 0; g < groups && size > 0; g++)
            {
                List<double> group = search.FindGroup(size, grouped ? MCR54_INPUT_BW_KHZ : 0);
                found.AddRange(group.Select(f => new FrequencySolution((int)Math.Round(f * 1000.0), grouped ? g : -1)));
                if (group.Count < size)
                    break;
            }

            return new SolutionsCalculation
            {
                Profile = profile,
                Solutions = found,
                SolutionsGroupSize = grouped ? groupSize : 1
            };
        }

        /// <summary>
        /// The candidates of one calculation and the set found so far (the fixed solutions first).
        /// Candidate k is the frequency k * step; _hits[k - _kMin] counts the products of the set
        /// lying closer to it than their spread.
        /// </summary>
        private class SolutionSearch
        {
            private readonly Intermodulation _interm;
            private readonly double _step;
            private readonly List<long> _candidates = new List<long>();
            private readonly long _kMin;
            private readonly int[] _hits;
            private readonly List<double> _set = new List<double>();

            public SolutionSearch(Intermodulation interm, List<RangeFreq> rangesKHz, double stepKHz)
            {
                _interm = interm;
                _step = stepKHz;
                foreach (RangeFreq range in rangesKHz.OrderBy(r => r.StartFreq))
                {
                    for (long k = (long)Math.Ceiling(range.StartFreq / _step - 1e-9); k * _step <= range.StopFreq + 1e-9; k++)
                    {
                        if ((_candidates.Count == 0 || k > _candidates[_candidates.Count - 1])
                            && !(interm.ScanLevel?.Invoke(k * _step) > interm.ExclusionThreshold))
                            _candidates.Add(k);
                    }
                }
                _kMin = _candidates.Count > 0 ? _candidates[0] : 0;
                _hits = new int[_candidates.Count > 0 ? _candidates[_candidates.Count - 1] - _kMin + 1 : 0];

                foreach (double f in interm._solutions.Distinct())
                    Add(f);
            }

            /// <summary>
            /// The lowest group of size solutions within span (no limit when 0) that fits the set,
            /// added to it; with no span, as many as fit when fewer do; else none.
            /// </summary>
            public List<double> FindGroup(int size, double span)
            {
                for (int first = 0; first < _candidates.Count; first++)
                {
                    double anchor = _candidates[first] * _step;
                    if (!Fits(anchor))
                        continue;
                    var group = new List<double>();
                    Add(anchor);
                    group.Add(anchor);
                    for (int i = first + 1; i < _candidates.Count && group.Count < size; i++)
                    {
                        double f = _candidates[i] * _step;
                        if (span > 0 && f - anchor > span)
                            break;
                        if (Fits(f))
                        {
                            Add(f);
                            group.Add(f);
                        }
                    }
                    if (group.Count == size || span <= 0)
                        return group;
                    for (int i = group.Count - 1; i >= 0; i--)
                        RemoveLast(group[i]);
                }
                return new List<double>();
            }

            /// <summary>
            /// f keeps its distances and no third-order product of the set with f hits another member.
            /// </summary>
            private bool Fits(double f)
            {
                long k = (long)Math.Round(f / _step);
                if (_hits[k - _kMin] > 0)
                    return false;
                foreach (double a in _interm._avoided)
                {
                    if (Math.Abs(f - a) < _interm.AvoidCarrier)
                        return false;
                }
                foreach (double s in _set)
                {
                    double d = Math.Abs(f - s);
                    if (d == 0 || d < _interm.CarrierSpacing)
                        return false;
                }
                double spread2 = _interm.Spread_Ch32;
                double spread3 = _interm.Spread_Ch33;
                for (int i = 0; i < _set.Count; i++)
                {
                    double a = _set[i];
                    if (HitsMember(2 * f - a, spread2, a, a) || HitsMember(2 * a - f, spread2, a, a))
                        return false;
                    for (int j = 0; j < _set.Count; j++)
                    {
                        if (j == i)
                            continue;
                        double b = _set[j];
                        if (HitsMember(f + a - b, spread3, a, b))
                            return false;
                        if (j > i && HitsMember(a + b - f, spread3, a, b))
                            return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// A member other than the product's generators x and y lies closer than spread to it.
            /// </summary>
            private bool HitsMember(double product, double spread, double x, double y)
            {
                int idx = _set.BinarySearch(product - spread);
                if (idx < 0)
                    idx = ~idx;
                for (; idx < _set.Count && _set[idx] < product + spread; idx++)
                {
                    double s = _set[idx];
                    if (s != x && s != y && Math.Abs(s - product) < spread)
                        return true;
                }
                return false;
            }

            private void Add(double f)
            {
                MarkProducts(f, 1);
                int idx = _set.BinarySearch(f);
                _set.Insert(idx < 0 ? ~idx : idx, f);
            }

            /// <summary>
            /// Takes back the last Add(f).
            /// </summary>
            private void RemoveLast(double f)
            {
                _set.Remove(f);
                MarkProducts(f, -1);
            }

            /// <summary>
            /// Counts (delta 1) or uncounts (-1) on the candidates the products of f with the set.
            /// </summary>
            private void MarkProducts(double f, int delta)
            {
                for (int i = 0; i < _set.Count; i++)
                {
                    double a = _set[i];
                    Mark(2 * f - a, _interm.Spread_Ch32, delta);
                    Mark(2 * a - f, _interm.Spread_Ch32, delta);
                    for (int j = 0; j < _set.Count; j++)
                    {
                        if (j == i)
                            continue;
                        Mark(f + a - _set[j], _interm.Spread_Ch33, delta);
                        if (j > i)
                            Mark(a + _set[j] - f, _interm.Spread_Ch33, delta);
                    }
                }
            }

            private void Mark(double product, double spread, int delta)
            {
                long from = Math.Max((long)Math.Floor((product - spread) / _step), _kMin);
                long to = Math.Min((long)Math.Ceiling((product + spread) / _step), _kMin + _hits.Length - 1);
                for (long k = from; k <= to; k++)
                {
                    if (Math.Abs(k * _step - product) < spread)
                        _hits[k - _kMin] += delta;
                }
            }
        }
    }
}
