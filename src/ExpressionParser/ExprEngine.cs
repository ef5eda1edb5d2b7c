/*
 * Holds the names a parser may treat as functions and a table of named parser objects, and creates
 * parsers bound to itself. The constructor seeds the function list with the trig functions and
 * their inverses, sqrt, if, not, and, or, and pi, so a fresh engine already knows them. Function
 * lookups ignore case, and so does the parser table, which keeps one parser per name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace InterOpVALMEVIO.ExpressionParser
{
    public class ExprEngine
    {
        public ExprEngine()
        {

            Init();
        }
        public ExprParser CreateParser()
        {
            return new ExprParser(this);
        }

        /// <summary>
        /// Any parser already stored under the name, in any casing, is removed first, so
        /// registering never fails on a duplicate and always returns true.
        /// </summary>
        public bool RegisterExprParser(string exprParserName, ExprParser newExprParser)
        {
            UnRegisterExprParser(exprParserName);

            m_exprPaserContainer.Add(exprParserName, newExprParser);

            return true;
        }

        public bool UnRegisterExprParser(string exprParserName)
        {
            if (m_exprPaserContainer.ContainsKey(exprParserName))
            {
                m_exprPaserContainer.Remove(exprParserName);
                return true;
            }
            else
            {
                return false;
            }
        }

        public ExprParser FindParser(string exprParserName) 
        {
            if (m_exprPaserContainer.ContainsKey(exprParserName)) 
            {
                return m_exprPaserContainer[exprParserName];
            }

            return null;
        }

        public void RegisterFunction(string sFunctionName)
        {
            // The duplicate check ignores case, so registering "SIN" after "sin" adds nothing.
            if (!m_functionContainer.Contains(sFunctionName, StringComparer.OrdinalIgnoreCase) )
            {
                m_functionContainer.Add(sFunctionName);
            }
        }

        public void UnRegisterFunction(string sFunctionName)
        {
            // List.Remove compares with default, case-sensitive equality, so "SIN" does not remove
            // "sin".
            m_functionContainer.Remove(sFunctionName);
        }

        /// <summary>
        /// On a match the caller's own spelling is returned, not the stored one:
        /// FindFunction("SIN") returns "SIN". Otherwise the result is null.
        /// </summary>
        public string FindFunction(string sFunctionName)
        {
            if (m_functionContainer.Contains(sFunctionName,StringComparer.OrdinalIgnoreCase))
                return sFunctionName;
            else
                return null;
        }
        /// <summary>
        /// Performs the same check and returns the same result as FindFunction.
        /// </summary>
        public string FindFunctionAndAdjustName(string sFunctionName)
        {
            if (m_functionContainer.Contains(sFunctionName, StringComparer.OrdinalIgnoreCase))
                return sFunctionName;
            else
                return null;
        }

        private void Init()
        {
            // 数学函数
            RegisterFunction("sin");
            RegisterFunction("cos");
            RegisterFunction("tan");
            RegisterFunction("asin");
            RegisterFunction("acos");
            RegisterFunction("atan");
            RegisterFunction("sqrt");

            // if 函数
            RegisterFunction("if");

            // 逻辑运算
            RegisterFunction("not");
            RegisterFunction("and");
            RegisterFunction("or");

            // 常量
            RegisterFunction("pi");
        }

        private List<string> m_functionContainer = new List<string>();
        private Dictionary<string, ExprParser> m_exprPaserContainer = new Dictionary<string, ExprParser>(StringComparer.OrdinalIgnoreCase);
    }
}
