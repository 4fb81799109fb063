/*
 * Combines a list of conditions into one boolean and compares two values with a ConditionOperator.
 * Null, empty or fully unevaluable lists count as passed, so a node with no usable conditions is
 * never blocked. Both loops short-circuit, and evaluate is only called on items that isEvaluable
 * accepted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLVERIO.EasyNodeDialogSystem
{
    public static class DialogConditionUtility
    {
        // Filters evaluable conditions and evaluates the rest according to "and"/"or" logic.
        public static bool EvaluateWithAndOrLogic<T>(
            this IReadOnlyList<T> conditions,
            bool isAndLogic,
            Func<T, bool> isEvaluable,
            Func<T, bool> evaluate)
        {
            if (conditions == null)
            {
                return true;
            }

            List<T> evaluableConditions = new List<T>(conditions.Count);
            for (int i = 0; i < conditions.Count; i++)
            {
                T condition = conditions[i];
                if (condition == null)
                {
                    continue;
                }

                if (isEvaluable(condition))
                {
                    evaluableConditions.Add(condition);
                }
            }

            if (evaluableConditions.Count == 0)
            {
                return true;
            }

            // OR is used only with two or more evaluable conditions. With exactly one, AND and OR
            // give the same result, so it falls through to the AND loop. Example: isAndLogic
            // false, [false, true] returns true at the second item.
            if (evaluableConditions.Count >= 2 && !isAndLogic)
            {
                for (int i = 0; i < evaluableConditions.Count; i++)
                {
                    if (evaluate(evaluableConditions[i]))
                    {
                        return true;
                    }
                }

                return false;
            }

            for (int i = 0; i < evaluableConditions.Count; i++)
            {
                if (!evaluate(evaluableConditions[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Every operator maps the sign of CompareTo. Example: value 5, target 3,
        /// GreaterThanOrEquals gives 5.CompareTo(3) &gt; 0, so true.
        /// </summary>
        public static bool CompareConditionValues<T>(T value, T target, ConditionOperator op) where T : IComparable<T>
        {
            switch (op)
            {
                case ConditionOperator.Equals: return value.CompareTo(target) == 0;
                case ConditionOperator.NotEquals: return value.CompareTo(target) != 0;
                case ConditionOperator.GreaterThan: return value.CompareTo(target) > 0;
                case ConditionOperator.LessThan: return value.CompareTo(target) < 0;
                case ConditionOperator.GreaterThanOrEquals: return value.CompareTo(target) >= 0;
                case ConditionOperator.LessThanOrEquals: return value.CompareTo(target) <= 0;
            }

            // Reached only by an enum value not listed above. The condition then fails after a
            // console warning.
            Debug.LogWarning($"Unknown condition operator {op}.");
            return false;
        }
    }
}
