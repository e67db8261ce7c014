/*
 * Wraps one search filter on a named field and turns it either into an NHibernate ICriterion or
 * into a text fragment for a native query. Callers set the condition, field name and value, then
 * read FieldCriterion, which builds the criterion through produceCriterion on first use and caches
 * it until ExpValue is assigned again or DoProdCriterion is set to true. notIgnore decides whether
 * the value counts as present; conditions that need a value yield null when it does not, so the
 * caller can leave that filter out. translateMask turns the user wildcards '*' and '?' into SQL
 * '%' and '_' for the pattern conditions, and FieldLength caps how long a pattern may become.
 */
using System;
using System.Collections;
using NHibernate;
using NHibernate.Criterion;
using JalvaTor.Framework.util.enumeration;

namespace JalvaTor.Framework.util
{
    /// <summary>
    /// One field filter: its condition, field, value and flags, plus the criterion last built from
    /// them.
    /// </summary>
    [Serializable]
    public class Expression
    {
        protected Condition fieldCondition;
        protected string fieldName;
        protected object expValue;
        /// <summary>
        /// When false, FieldCriterion returns null whatever the condition is, so the filter drops
        /// out without the value being cleared.
        /// </summary>
        protected bool enable = true;
        /// <summary>
        /// For string values this picks the case-insensitive Eq and Like variants, and for EQ it
        /// also turns on trimming and mask handling.
        /// </summary>
        protected bool ignoreCase = true;
        /// <summary>
        /// Makes notIgnore treat an empty string as an absent value.
        /// </summary>
        protected bool ignoreEmpty = true;
        protected ICriterion fieldCriterion;
        /// <summary>
        /// Marks the cached criterion as stale. It starts true, so the first read of FieldCriterion
        /// builds the criterion.
        /// </summary>
        protected bool doProdCriterion = true;
        protected string joinModelName = null;
        protected Expression subExpression = null;
        protected int fieldLength;

        public Condition FieldCondition
        {
            get { return fieldCondition; }
            set { fieldCondition = value; }
        }

        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value; }
        }

        public object ExpValue
        {
            get { return expValue; }
            // Assigning a value marks the cache as stale, so the next FieldCriterion read rebuilds
            // with the new value instead of returning the old criterion.
            set
            {
                expValue = value;
                doProdCriterion = true;
            }
        }

        public ICriterion FieldCriterion
        {
            // The checks run in this order: a disabled expression gives null, IGNORE gives null
            // without touching the cache, and otherwise the criterion is rebuilt only when it is
            // stale. The result can still be null when produceCriterion finds no usable value.
            get
            {
                if (enable)
                {
                    if ( fieldCondition == Condition.IGNORE )
                        return null;
                    if ( doProdCriterion )
                    {
                        fieldCriterion = produceCriterion(this);
                    }

                    doProdCriterion = false;
                    return fieldCriterion;
                }

                return null;
            }

            // A value stored here is kept only while doProdCriterion is false. The flag starts
            // true and every ExpValue assignment sets it true again, so the next read overwrites
            // this value unless DoProdCriterion is set to false first.
            set
            {
                fieldCriterion = value;
            }
        }

        public bool Enable
        {
            get { return enable; }
            set { enable = value; }
        }

        public bool IgnoreCase
        {
            get { return ignoreCase; }
            set { ignoreCase = value; }
        }

        public bool IgnoreEmpty
        {
            get { return ignoreEmpty; }
            set { ignoreEmpty = value; }
        }

        /// <summary>
        /// Setting FieldName, FieldCondition, IgnoreCase or FieldLength does not mark the cache
        /// stale, so set this to true after changing them to force a rebuild.
        /// </summary>
        public bool DoProdCriterion
        {
            get { return doProdCriterion; }
            set { doProdCriterion = value; }
        }

        public string JoinModelName
        {
            get { return joinModelName; }
            set { joinModelName = value; }
        }

        public Expression SubExpression
        {
            get { return subExpression; }
            set { subExpression = value; }
        }

        /// <summary>
        /// A value of zero or less means no cap. A positive value is the longest pattern the Like
        /// conditions may produce, and longer input is cut to this length.
        /// </summary>
        public int FieldLength { get; set; } = 0;

        /// <summary>
        /// The defaults are ignoreEmpty and ignoreCase true, with no join model and a null value. A
        /// null value makes notIgnore false until ExpValue is set.
        /// </summary>
        public Expression(Condition condition, string fieldName) : this(condition, fieldName, true, true, null, null)
        {
        }

        public Expression(Condition condition, string fieldName, bool ignoreEmpty, bool ignoreCase) : this(condition, fieldName, ignoreEmpty, ignoreCase, null, null)
        {
        }

        public Expression(Condition condition, string fieldName, bool ignoreEmpty, bool ignoreCase, string joinModelName) : this(condition, fieldName, ignoreEmpty, ignoreCase, joinModelName, null)
        {
        }

        /// <summary>
        /// The value goes in through the ExpValue property, which leaves doProdCriterion true, so
        /// the first FieldCriterion read builds the criterion.
        /// </summary>
        public Expression(Condition condition, string fieldName, bool ignoreEmpty, bool ignoreCase, string joinModelName, object value)
        {
            FieldCondition = condition;
            FieldName = fieldName;
            IgnoreEmpty = ignoreEmpty;
            IgnoreCase = ignoreCase;
            JoinModelName = joinModelName;
            ExpValue = value;

        }
        public Expression(Condition condition, string fieldName, bool ignoreEmpty, bool ignoreCase, string joinModelName, object value, int length) : this(condition, fieldName, ignoreEmpty, ignoreCase, joinModelName, value)
		{
            FieldLength = length;
        }

        /// <summary>
        /// Returns true when the value should be used. Null is absent; "" is absent only when
        /// IgnoreEmpty is set. A blank string such as "  " counts as present because it is not
        /// trimmed here. Non-string values such as 0 or DateTime.MinValue always count as present.
        /// </summary>
        public bool notIgnore()
        {
            if (ExpValue != null)
            {
                
                if (IgnoreEmpty)
                {
                    if (ExpValue is string)
                    {
                        if ( ((string) ExpValue).Length == 0 )
                            return false;
                    }
                }


                return true;

            }
// ReSharper disable RedundantIfElseBlock
            else
// ReSharper restore RedundantIfElseBlock
            {
                return false;
            }
        }

        /// <summary>
        /// A single if/else chain on the condition. Each branch either returns a criterion or falls
        /// through to the final null. ISNULL, ISNOTNULL and ISNOTNULLOREMPTY do not look at the
        /// value, while every other condition requires notIgnore to be true.
        /// </summary>
        public static ICriterion produceCriterion(Expression exp)
        {
            Condition cond = exp.FieldCondition;
            object val = exp.ExpValue;
            bool notIgnore = exp.notIgnore();

            // ReSharper disable CSharpWarnings::CS0665
            if ( cond == Condition.EQ )
            {
                if (notIgnore)
// ReSharper restore CSharpWarnings::CS0665
                {
                    // The case-insensitive path applies only to strings. It trims the value, and
                    // if nothing is left it returns no criterion at all (falling to the final
                    // null) instead of comparing with "".
                    if (exp.IgnoreCase && val is string)
                    {
                        string expStr = ((string)val).Trim();
                        if ( !string.IsNullOrEmpty(expStr) ) {
                            // Input longer than FieldLength is cut without going through
                            // translateMask. For example, with FieldLength 3, "ab*d" becomes
                            // "ab*". Shorter input is masked, so "ab*" becomes "ab%", which Eq
                            // still compares as literal characters.
                            if (exp.FieldLength > 0 && expStr.Length > exp.FieldLength) {
                                expStr = expStr.Substring(0, exp.FieldLength);
                            } else {
                                expStr = translateMask(expStr);
                            }
                            return Restrictions.Eq(exp.FieldName, expStr).IgnoreCase();
                        }
                    } else
                    {
                        // Non-string values, and strings when IgnoreCase is false, are compared as
                        // given, without trimming.
                        return Restrictions.Eq(exp.FieldName, val);
                    }
                }
            }
            else if ( cond == Condition.NE )
            {
                if (notIgnore)
                {
                    if (exp.IgnoreCase && val is string)
                    {
                        // NE trims the string but applies no length cap or mask, unlike EQ.
                        return Restrictions.Not(Restrictions.Eq(exp.FieldName,((string)val).Trim()).IgnoreCase());
                    }
                    else
                    {
                        return Restrictions.Not(Restrictions.Eq(exp.FieldName, val));
                    }
                }

            }
            else if ( cond == Condition.GE )
            {
                // The ordering conditions pass the value unchanged, so its type has to suit the
                // mapped property.
                if (notIgnore)
                    return Restrictions.Ge(exp.FieldName, val);

            }
            else if ( cond == Condition.LE )
            {
                if (notIgnore)
                {
                    return Restrictions.Le(exp.FieldName, val);
                }

            }
            else if ( cond == Condition.GT )
            {
                if (notIgnore)
                    return Restrictions.Gt(exp.FieldName, val);

            }
            else if ( cond == Condition.LT )
            {
                if (notIgnore)
                {
                    return Restrictions.Lt(exp.FieldName, val);
                }

            }
            else if ( cond == Condition.EQMASK )
            {
                // EQMASK adds no wildcards of its own; only '*' or '?' typed by the user make it a
                // pattern. Non-string values fall through to null.
                if (notIgnore)
                {
                    if (val is string)
                    {
                        string exps = ((string)val).Trim();

                        if (exps.Length > 0)
                        {
                            // When input is longer than the column, it is cut to FieldLength and
                            // translateMask is skipped, so any '*' or '?' it holds stays literal.
                            if (exp.FieldLength > 0 && exps.Length > exp.FieldLength) {
                                exps = exps.Substring(0, exp.FieldLength);
                            } else {
                                exps = translateMask(exps);
                            }

                            if (exp.IgnoreCase)
                            {
                                return Restrictions.InsensitiveLike(exp.FieldName, exps);
                            }
                            else
                            {
                                return Restrictions.Like(exp.FieldName, exps);
                            }
                        }
                    }
                }

            }
            else if ( cond == Condition.EQMASKALL )
            {
                if (notIgnore)
                {
                    if (val is string)
                    {
                        string exps = ((string)val).Trim();
                        if (exps.Length > 0)
                        {
							// The same wildcard rules apply to EQMASKALL, LIKEALL and NOTLIKEALL.
							// With no cap, "abc" becomes "%abc%". With FieldLength 5, "abcde"
							// stays unchanged (equal length), "abcdefg" becomes "abcde", "abcd"
							// becomes "abcd%", and with FieldLength 10, "abcd" becomes "%abcd%".
							if ( !(exp.FieldLength > 0) ) {
								exps = '%' + translateMask(exps) + '%';
							} else if ( exps.Length == exp.FieldLength ) {
								exps = translateMask(exps);
							} else if ( exps.Length > exp.FieldLength ) {
								exps = exps.Substring(0, exp.FieldLength);
							} else if ( exps.Length + 2 > exp.FieldLength ) {
								exps = translateMask(exps) + '%';
							} else {
								exps = '%' + translateMask(exps) + '%';
							}
                            if (exp.IgnoreCase)
                            {
                                return Restrictions.InsensitiveLike(exp.FieldName, exps);
                            }
                            else
                            {
                                return Restrictions.Like(exp.FieldName, exps);
                            }
                        }
                    }
                }

            }
            else if ( cond == Condition.EQMASKLEFT )
            {
                if (notIgnore)
                {
                    if (val is string)
                    {
                        string exps = ((string)val).Trim();
                        if (exps.Length > 0)
                        {
                            // The leading-wildcard rules are shared with LIKELEFT. With no cap,
                            // "abc" becomes "%abc". With FieldLength 5, "abcde" stays unchanged,
                            // "abcdefg" becomes "abcde", and "abc" becomes "%abc".
                            if ( !(exp.FieldLength > 0) ) {
                                exps = '%' + translateMask(exps);
			                } else if ( exps.Length == exp.FieldLength ) {
				                exps = translateMask(exps);
			                } else if ( exps.Length > exp.FieldLength ) {
				                exps = exps.Substring(0, exp.FieldLength);
			                } else if ( exps.Length + 1 > exp.FieldLength ) {
				                exps = translateMask(exps);
			                } else {
				                exps = '%' + translateMask(exps);
			                }
                            if (exp.IgnoreCase)
                            {
                                return Restrictions.InsensitiveLike(exp.FieldName, exps);
                            }
                            else
                            {
                                return Restrictions.Like(exp.FieldName, exps);
                            }
                        }
                    }
                }

            }
            else if ( cond == Condition.EQMASKRIGHT )
            {
                if (notIgnore)
                {
                    if (val is string)
                    {
                        string exps = ((string)val).Trim();
                        if (exps.Length > 0)
                        {
                            // The trailing-wildcard rules are shared with LIKERIGHT. With no cap,
                            // "abc" becomes "abc%". With FieldLength 5, "abcde" stays unchanged,
                            // "abcdefg" becomes "abcde", and "abc" becomes "abc%".
                            if ( !(exp.FieldLength > 0) ) {
                                exps = translateMask(exps) + '%';
                            } else if ( exps.Length == exp.FieldLength ) {
                                exps = translateMask(exps);
                            } else if ( exps.Length > exp.FieldLength ) {
                                exps = exps.Substring(0, exp.FieldLength);
                            } else if ( exps.Length + 1 > exp.FieldLength ) {
                                exps = translateMask(exps);
                            } else {
                                exps = translateMask(exps) + '%';
                            }
                            if (exp.IgnoreCase)
                            {
                                return Restrictions.InsensitiveLike(exp.FieldName, exps);
                            }
                            else
                            {
                                return Restrictions.Like(exp.FieldName, exps);
                            }
                        }
                    }
                }
            }
            else if ( cond == Condition.LIKEALL )
            {
                if (notIgnore)
                {
                    // A decimal is turned into text with the current culture's format before
                    // matching. For example, 12.50m gives the pattern "%12.50%" when there is no
                    // cap and '.' is the culture's separator.
                    if (val is decimal)
                    {
                        val = val.ToString();
                    }

                    if (val is string)
                    {
                        string exps = ((string)val).Trim();
                        if (exps.Length > 0)
                        {
                            if ( !(exp.FieldLength > 0) ) {
                                exps = '%' + translateMask(exps) + '%';
                            } else if ( exps.Length == exp.FieldLength ) {
                                exps = translateMask(exps);
                            } else if ( exps.Length > exp.FieldLength ) {
                                exps = exps.Substring(0, exp.FieldLength);
                            } else if ( exps.Length + 2 > exp.FieldLength ) {
                                exps = translateMask(exps) + '%';
                            } else {
                                exps = '%' + translateMask(exps) + '%';
                            }
                            if (exp.IgnoreCase)
                            {
                                return Restrictions.InsensitiveLike(exp.FieldName, exps);
                            }
                            else
                            {
                                return Restrictions.Like(exp.FieldName, exps);
                            }
                        }
                    }
                }
            }
            else if ( cond == Condition.NOTLIKEALL )
            {
                // Builds the same pattern as LIKEALL, then negates the Like, so rows whose field
                // contains the text are excluded.
                if (notIgnore)
                {
                    if (val is decimal)
                    {
                        val = val.ToString();
                    }

                    if (val is string)
                    {
                        string exps = ((string)val).Trim();
                        if (exps.Length > 0)
                        {
                            if ( !(exp.FieldLength > 0) ) {
                                exps = '%' + translateMask(exps) + '%';
                            } else if ( exps.Length == exp.FieldLength ) {
                                exps = translateMask(exps);
                            } else if ( exps.Length > exp.FieldLength ) {
                                exps = exps.Substring(0, exp.FieldLength);
                            } else if ( exps.Length + 2 > exp.FieldLength ) {
                                exps = translateMask(exps) + '%';
                            } else {
                                exps = '%' + translateMask(exps) + '%';
                            }
                            if (exp.IgnoreCase)
                            {
                                return Restrictions.Not(Restrictions.InsensitiveLike(exp.FieldName, exps));
                            }
                            else
                            {
                                return Restrictions.Not(Restrictions.Like(exp.FieldName, exps));
                            }
                        }
                    }
                }
            }
            else if ( cond == Condition.LIKELEFT )
            {
                if (notIgnore)
                {
                    if (val is string)
                    {
                        string exps = ((string)val).Trim();
                        if (exps.Length > 0)
                        {
                            if ( !(exp.FieldLength > 0) ) {
                                exps = '%' + translateMask(exps);
                            } else if ( exps.Length == exp.FieldLength ) {
                                exps = translateMask(exps);
                            } else if ( exps.Length > exp.FieldLength ) {
                                exps = exps.Substring(0, exp.FieldLength);
                            } else if ( exps.Length + 1 > exp.FieldLength ) {
                                exps = translateMask(exps);
                            } else {
                                exps = '%' + translateMask(exps);
                            }
                            if (exp.IgnoreCase)
                            {
                                return Restrictions.InsensitiveLike(exp.FieldName, exps);
                            }
                            else
                            {
                                return Restrictions.Like(exp.FieldName, exps);
                            }
                        }
                    }
                }

            }
            else if ( cond == Condition.LIKERIGHT )
            {
                if (notIgnore)
                {
                    if (val is string)
                    {
                        string exps = ((string)val).Trim();
                        if (exps != null && exps.Length > 0)
                        {
                            if ( !(exp.FieldLength > 0) ) {
                                exps = translateMask(exps) + '%';
                            } else if ( exps.Length == exp.FieldLength ) {
                                exps = translateMask(exps);
                            } else if ( exps.Length > exp.FieldLength ) {
                                exps = exps.Substring(0, exp.FieldLength);
                            } else if ( exps.Length + 1 > exp.FieldLength ) {
                                exps = translateMask(exps);
                            } else {
                                exps = translateMask(exps) + '%';
                            }
                            if (exp.IgnoreCase)
                            {
                                return Restrictions.InsensitiveLike(exp.FieldName, exps);
                            }
                            else
                            {
                                return Restrictions.Like(exp.FieldName, exps);
                            }
                        }
                    }
                }

            }
            else if ( cond == Condition.IN )
            {
                // An empty collection or array returns no criterion, so no empty IN list is
                // produced.
                if (notIgnore)
                {
                    if (val is ICollection)
                    {
                        ICollection valc = (ICollection)val;
                        if (valc.Count > 0)
                        {
                            return Restrictions.In(exp.FieldName, valc);
                        }
                    } else if (val is object[])
                    {
                        object[] valo = (object[])val;
                        if (valo.Length > 0)
                        {
                            return Restrictions.In(exp.FieldName, valo);
                        }
                    }
                }
            }
            else if ( cond == Condition.ISNOTNULL )
            {
                // Null checks use only the field name and apply even when the value is null.
                return Restrictions.IsNotNull(exp.FieldName);
            }
            else if ( cond == Condition.ISNULL )
            {
                return Restrictions.IsNull(exp.FieldName);
            }
            else if ( cond == Condition.EQDATE )
            {
                // Requires ExpValue to be a DateTime, because the cast is not guarded. Another
                // type throws InvalidCastException. The range runs from DateUtil.BeginOfDay to
                // DateUtil.EndOfDay of that date, both ends included.
                if (notIgnore)
                {
                    Junction jun = Restrictions.Conjunction();
                    SimpleExpression con1 = Restrictions.Ge(exp.FieldName, DateUtil.BeginOfDay(((DateTime)val)));
                    jun.Add(con1);
                    SimpleExpression con2 = Restrictions.Le(exp.FieldName, DateUtil.EndOfDay(((DateTime)val)));
                    jun.Add(con2);
                    return jun;
                }

            }
            else if ( cond == Condition.DATEFROM )
            {
                // Unlike EQDATE, a value that is not a DateTime is checked first and simply yields
                // null.
                if (notIgnore)
                    if ( val is DateTime )
                        return Restrictions.Ge(exp.FieldName, DateUtil.BeginOfDay(((DateTime)val)));
            }
            else if ( cond == Condition.DATETO )
            {
                if (notIgnore)
                    if ( val is DateTime )
                        return Restrictions.Le(exp.FieldName, DateUtil.EndOfDay(((DateTime)val)));
            }
            else if ( cond == Condition.ISNOTNULLOREMPTY )
            {
                // Matches rows whose field is neither null nor equal to the empty string.
                return Restrictions.And(Restrictions.IsNotNull(exp.FieldName),Restrictions.Not(Restrictions.Eq(exp.FieldName, string.Empty)));
            }
            
            // Null means "no restriction". Callers adding this to a query have to skip it.
            return null;
        }

        /// <summary>
        /// Builds only SQL text of the form alias.Field op :Field and binds no values; the caller
        /// has to bind the parameter under the same name. It returns null when a value-based
        /// condition has no usable value, and string.Empty for NE, NOTLIKEALL and EQDATE.
        /// </summary>
        public static string produceCriterionForNative(Expression exp, string alias)
        {
            Condition cond = exp.FieldCondition;
            object val = exp.ExpValue;
            bool notIgnore = exp.notIgnore();

            // ReSharper disable CSharpWarnings::CS0665
            if (cond == Condition.EQ)
            {
                if (notIgnore)
// ReSharper restore CSharpWarnings::CS0665
                {
                    // With alias "t" and field "Name" this gives "lower(t.Name) = :Name". Only the
                    // column is lowered, so the bound value must be lowercase for the comparison
                    // to ignore case.
                    if (exp.IgnoreCase && val is string)
                    {
                        return "lower(" + alias + "." + exp.FieldName + ") = :" + exp.FieldName;
                    } else {
						return alias + "." + exp.FieldName + " = :" + exp.FieldName;
					}
                }
            }
            else if (cond == Condition.NE)
            {
                if (notIgnore)
                {
                    if (exp.IgnoreCase && val is string)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }

            }
            else if (cond == Condition.GE)
            {
                // The comparison fragments all reuse the field name as the parameter name, for
                // example "t.Age >= :Age".
                if (notIgnore)
                    return alias + "." + exp.FieldName + " >= :" + exp.FieldName;

            }
            else if (cond == Condition.LE)
            {
                if (notIgnore)
                {
                    return alias + "." + exp.FieldName + " <= :" + exp.FieldName;
                }

            }
            else if (cond == Condition.GT)
            {
                if (notIgnore)
                    return alias + "." + exp.FieldName + " > :" + exp.FieldName;

            }
            else if (cond == Condition.LT)
            {
                if (notIgnore)
                    return alias + "." + exp.FieldName + " < :" + exp.FieldName;
            }
            else if (cond == Condition.EQMASK)
            {
                if (notIgnore)
                {
                    if (val is string)
                    {
                        string exps = ((string)val).Trim();

                        if (exps.Length > 0)
                        {
                            exps = translateMask(exps);

                            // The returned text holds no wildcards; the pattern string itself has
                            // to be bound to the :Field parameter by the caller.
                            if (exp.IgnoreCase)
                            {
                                return "lower(" + alias + "." + exp.FieldName + ") like :" + exp.FieldName;
                            }
                            else
                            {
                                return alias + "." + exp.FieldName + " like :" + exp.FieldName;
                            }
                        }
                    }
                }

            }
            else if (cond == Condition.EQMASKALL)
            {
                if (notIgnore)
                {
                    if (val is string)
                    {
                        string exps = ((string)val).Trim();
                        if (exps.Length > 0)
                        {
                            exps = '%' + translateMask(exps) + '%';
                            if (exp.IgnoreCase)
                            {
                                return "lower(" + alias + "." + exp.FieldName + ") like :" + exp.FieldName;
                            }
                            else
                            {
                                return alias + "." + exp.FieldName + " like :" + exp.FieldName;
                            }
                        }
                    }
                }

            }
            else if (cond == Condition.EQMASKLEFT)
            {
                if (notIgnore)
                {
                    if (val is string)
                    {
                        string exps = ((string)val).Trim();
                        if (exps.Length > 0)
                        {
                            exps = '%' + translateMask(exps);
                            if (exp.IgnoreCase)
                            {
                                return "lower(" + alias + "." + exp.FieldName + ") like :" + exp.FieldName;
                            }
                            else
                            {
                                return alias + "." + exp.FieldName + " like :" + exp.FieldName;
                            }
                        }
                    }
                }

            }
            else if (cond == Condition.EQMASKRIGHT)
            {
                if (notIgnore)
                {
                    if (val is string)
                    {
                        string exps = ((string)val).Trim();
                        if (exps.Length > 0)
                        {
                            exps = translateMask(exps) + '%';
                            if (exp.IgnoreCase)
                            {
                                return "lower(" + alias + "." + exp.FieldName + ") like :" + exp.FieldName;
                            }
                            else
                            {
                                return alias + "." + exp.FieldName + " like :" + exp.FieldName;
                            }
                        }
                    }
                }

            }
            else if (cond == Condition.LIKEALL)
            {
                if (notIgnore)
                {
                    // The conversion changes only which branch is taken. The decimal is not part
                    // of the returned text.
                    if (val is decimal)
                    {
                        val = val.ToString();
                    }

                    if (val is string)
                    {
                        string exps = (string)val;
                        if (exps.Length > 0)
                        {
                            exps = '%' + exps + '%';
                            if (exp.IgnoreCase)
                            {
                                return "lower(" + alias + "." + exp.FieldName + ") like :" + exp.FieldName;
                            }
                            else
                            {
                                return alias + "." + exp.FieldName + " like :" + exp.FieldName;
                            }
                        }
                    }
                }

            }
            else if (cond == Condition.NOTLIKEALL)
            {
                if (notIgnore)
                {
                    if (val is decimal)
                    {
                        val = val.ToString();
                    }

                    if (val is string)
                    {
                        string exps = ((string)val).Trim();
                        if (exps.Length > 0)
                        {
                            exps = '%' + exps + '%';
                            return string.Empty;
                        }
                    }
                }

            }
            else if (cond == Condition.LIKELEFT)
            {
                if (notIgnore)
                {
                    if (val is string)
                    {
                        string exps = ((string)val).Trim();
                        if (exps.Length > 0)
                        {
                            exps = '%' + exps;
                            if (exp.IgnoreCase)
                            {
                                return "lower(" + alias + "." + exp.FieldName + ") like :" + exp.FieldName;
                            }
                            else
                            {
                                return alias + "." + exp.FieldName + " like :" + exp.FieldName;
                            }
                        }
                    }
                }

            }
            else if (cond == Condition.LIKERIGHT)
            {
                if (notIgnore)
                {
                    if (val is string)
                    {
                        string exps = ((string)val).Trim();
                        if (exps != null && exps.Length > 0)
                        {
                            exps += '%';
                            if (exp.IgnoreCase)
                            {
                                return "lower(" + alias + "." + exp.FieldName + ") like :" + exp.FieldName;
                            }
                            else
                            {
                                return alias + "." + exp.FieldName + " like :" + exp.FieldName;
                            }
                        }
                    }
                }

            }
            else if (cond == Condition.IN)
            {
                if (notIgnore)
                {
                    if (val is ICollection)
                    {
                        ICollection valc = (ICollection)val;
                        if (valc.Count > 0)
                        {
                            // Produces "t.Id IN :Id". The caller binds the list, and an empty list
                            // returns null before any text is built.
                            return alias + "." + exp.FieldName + " IN :" + exp.FieldName;
                        }
                    }
                    else if (val is object[])
                    {
                        object[] valo = (object[])val;
                        if (valo.Length > 0)
                        {
                            return alias + "." + exp.FieldName + " IN :" + exp.FieldName;
                        }
                    }
                }
            }
            else if (cond == Condition.ISNOTNULL)
            {
                // Null checks need no parameter and ignore the value, as in produceCriterion.
                return alias + "." + exp.FieldName + " IS NOT NULL";
            }
            else if (cond == Condition.ISNULL)
            {
                return alias + "." + exp.FieldName + " IS NULL";
            }
            else if (cond == Condition.EQDATE)
            {
                if (notIgnore)
                {
                    return string.Empty;
                }

            }
            else if (cond == Condition.DATEFROM)
            {
                if (notIgnore)
                    if (val is DateTime)
                        return alias + "." + exp.FieldName + " >= :" + exp.FieldName + "From";
            }
            else if (cond == Condition.DATETO)
            {
                if (notIgnore)
                    if (val is DateTime)
                        return alias + "." + exp.FieldName + " <= :" + exp.FieldName + "To";
            }
            else if (cond == Condition.ISNOTNULLOREMPTY)
            {
                // With alias "t" and field "Name" this gives "(t.Name IS NOT NULL AND t.Name <>
                // '')". It is wrapped in parentheses so it stays one term when joined with other
                // fragments.
                string tmp = alias + "." + exp.FieldName;
                return "(" + tmp + " IS NOT NULL AND " + tmp + " <> '')";
            }

            return null;
        }

        /// <summary>
        /// Trims the text, then maps '*' to '%' and '?' to '_'. For example, " ab*c? " becomes
        /// "ab%c_". A '%' or '_' already in the input passes through and still acts as a wildcard.
        /// </summary>
        public static string translateMask(string s)
        {
            s = s.Trim();
            s = (s.Replace('*', '%'));
            s = (s.Replace('?', '_'));
            return s;
        }
    }
}
