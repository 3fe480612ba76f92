// Stands in for the MathParser library: evaluates + - * / with parentheses, unary signs, numbers with
// a '.' decimal point and named constants (names matched exactly, case included).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MathParser
{
    public class NamedConstant
    {
        public NamedConstant(string name, double value) { Name = name; Value = value; }
        public string Name { get; }
        public double Value { get; }
    }

    public class Grammar
    {
        public List<NamedConstant> NamedConstants { get; } = new List<NamedConstant>();
        public void AddNamedConstant(string name, double value) => NamedConstants.Add(new NamedConstant(name, value));
    }

    public class ParsingResult
    {
        internal ParsingResult(double value) { Value = value; }
        public double Value { get; }
    }

    public class ParserException : Exception
    {
        public ParserException(string message) : base(message) { }
    }

    public class Parser
    {
        private string text;
        private int pos;

        public Grammar Grammar { get; } = new Grammar();

        /// <summary>Throws ParserException when the text is not a valid expression.</summary>
        public ParsingResult Parse(string expression)
        {
            text = expression ?? "";
            pos = 0;
            double value = Sum();
            if (Peek() != '\0')
                throw new ParserException("Unexpected '" + text[pos] + "' at " + pos + ".");
            return new ParsingResult(value);
        }

        /// <summary>Division by zero gives an infinity or NaN, as double arithmetic does.</summary>
        public double Evaluate(string expression) => Parse(expression).Value;

        private char Peek()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
            return pos < text.Length ? text[pos] : '\0';
        }

        private double Sum()
        {
            double value = Product();
            for (char op = Peek(); op == '+' || op == '-'; op = Peek())
            {
                pos++;
                value = op == '+' ? value + Product() : value - Product();
            }
            return value;
        }

        private double Product()
        {
            double value = Unary();
            for (char op = Peek(); op == '*' || op == '/'; op = Peek())
            {
                pos++;
                value = op == '*' ? value * Unary() : value / Unary();
            }
            return value;
        }

        private double Unary()
        {
            char c = Peek();
            if (c == '+' || c == '-')
            {
                pos++;
                return c == '-' ? -Unary() : Unary();
            }
            if (c == '(')
            {
                pos++;
                double value = Sum();
                if (Peek() != ')')
                    throw new ParserException("Missing ')' at " + pos + ".");
                pos++;
                return value;
            }
            int start = pos;
            if (char.IsDigit(c) || c == '.')
            {
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
                    pos++;
                if (!double.TryParse(text.Substring(start, pos - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double number))
                    throw new ParserException("Bad number at " + start + ".");
                return number;
            }
            if (char.IsLetter(c) || c == '_')
            {
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
                    pos++;
                string name = text.Substring(start, pos - start);
                NamedConstant constant = Grammar.NamedConstants.Find(k => k.Name == name);
                if (constant == null)
                    throw new ParserException("Unknown name '" + name + "'.");
                return constant.Value;
            }
            throw new ParserException(c == '\0' ? "Unexpected end of expression." : "Unexpected '" + c + "' at " + pos + ".");
        }
    }
}
