// Stands in for ExpressionParser.RPNParser: turns an infix expression of numbers, + - * /, comparisons
// (< <= > >= = == != <>), && and || into postfix tokens, and evaluates them (decimal arithmetic).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ExpressionParser
{
    public class RPNParser
    {
        private static readonly Dictionary<string, int> Precedence = new Dictionary<string, int>
        {
            { "||", 0 }, { "&&", 1 }, { "=", 2 }, { "==", 2 }, { "!=", 2 }, { "<>", 2 },
            { "<", 3 }, { "<=", 3 }, { ">", 3 }, { ">=", 3 }, { "+", 4 }, { "-", 4 }, { "*", 5 }, { "/", 5 },
        };

        /// <summary>Shunting-yard. Numbers take '.' or ',' as decimal point and may carry a sign.
        /// The type and the flag are not used: numbers are typed when evaluated.</summary>
        public ArrayList GetPostFixNotation(string expression, Type type, bool flag)
        {
            var output = new ArrayList();
            var ops = new Stack<string>();
            bool operand = true; // an operand (or '(') is expected next
            for (int i = 0; i < expression.Length;)
            {
                char c = expression[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (char.IsDigit(c) || c == '.' || c == ',' || (operand && (c == '-' || c == '+')))
                {
                    int start = i++;
                    while (i < expression.Length && (char.IsDigit(expression[i]) || expression[i] == '.' || expression[i] == ','))
                        i++;
                    string number = expression.Substring(start, i - start).Replace(',', '.');
                    if (!number.Any(char.IsDigit))
                        throw new FormatException("Expected a number at " + start + ".");
                    output.Add(number);
                    operand = false;
                }
                else if (c == '(') { ops.Push("("); i++; operand = true; }
                else if (c == ')')
                {
                    while (ops.Count > 0 && ops.Peek() != "(")
                        output.Add(ops.Pop());
                    if (ops.Count == 0)
                        throw new FormatException("Unbalanced ')' at " + i + ".");
                    ops.Pop();
                    i++;
                }
                else
                {
                    string op = i + 1 < expression.Length && Precedence.ContainsKey(expression.Substring(i, 2)) ? expression.Substring(i, 2) : c.ToString();
                    if (!Precedence.ContainsKey(op) || operand)
                        throw new FormatException("Unexpected '" + op + "' at " + i + ".");
                    while (ops.Count > 0 && ops.Peek() != "(" && Precedence[ops.Peek()] >= Precedence[op])
                        output.Add(ops.Pop());
                    ops.Push(op);
                    i += op.Length;
                    operand = true;
                }
            }
            while (ops.Count > 0)
            {
                if (ops.Peek() == "(")
                    throw new FormatException("Unbalanced '('.");
                output.Add(ops.Pop());
            }
            return output;
        }

        public string Convert2String(ArrayList postfix) => string.Join(" ", postfix.ToArray());

        /// <summary>Returns a bool for a comparison or logical result, else the number converted to type.
        /// The values table is not used (the callers pass null).</summary>
        public object EvaluateRPN(ArrayList postfix, Type type, Hashtable values)
        {
            var stack = new Stack<object>();
            foreach (string token in postfix)
            {
                if (!Precedence.ContainsKey(token))
                {
                    stack.Push(decimal.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture));
                    continue;
                }
                object right = stack.Pop(), left = stack.Pop();
                if (token == "&&" || token == "||")
                {
                    stack.Push(token == "&&" ? (bool)left && (bool)right : (bool)left || (bool)right);
                    continue;
                }
                decimal a = (decimal)left, b = (decimal)right;
                switch (token)
                {
                    case "+": stack.Push(a + b); break;
                    case "-": stack.Push(a - b); break;
                    case "*": stack.Push(a * b); break;
                    case "/": stack.Push(a / b); break;
                    case "<": stack.Push(a < b); break;
                    case "<=": stack.Push(a <= b); break;
                    case ">": stack.Push(a > b); break;
                    case ">=": stack.Push(a >= b); break;
                    case "!=": case "<>": stack.Push(a != b); break;
                    default: stack.Push(a == b); break;
                }
            }
            object result = stack.Pop();
            if (stack.Count > 0)
                throw new FormatException("Missing operator.");
            return result is bool ? result : Convert.ChangeType(result, type);
        }
    }
}
