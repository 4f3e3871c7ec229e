/*
 * Exercises the expression parser through a minimal subclass that turns each evaluable token into
 * its first particle in angle brackets. The tests check how a string is split into literal and
 * token parts with their types and particles. They also show that an unclosed token leaves the
 * whole string literal and that an unknown kind of token passes through unevaluated. Finally, a
 * literal's result takes the default value's type, and the default itself is used when conversion
 * fails or the text is empty.
 */
using System.Linq;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.expression;
using Xunit;

namespace Tests.Part002
{
    public class ExpressionTests
    {
        /// <summary>Evaluates every known token to its first particle in angle brackets.</summary>
        private sealed class BracketExpression : Expression
        {
            public BracketExpression(string value, object defaultValue)
                : base(new StringExpression { Value = value }, defaultValue)
            {
            }

            /// <summary>
            /// The base class calls this for each token it evaluates, and returning true marks the
            /// token handled. For bindings.Amount.inputValue the particles are Amount and
            /// inputValue, so the part becomes &lt;Amount&gt;.
            /// </summary>
            protected override bool EvaluateExpressionPart(ExpressionPart part, out object retVal)
            {
                retVal = "<" + part.Particles[0] + ">";
                return true;
            }

            public object Result
            {
                // Exposes the protected evaluated value so the tests can assert on it.
                get { return EvaluatedValue; }
            }
        }

        [Fact]
        public void TokensAreSplitFromLiteralsAndEvaluatedInPlace()
        {
            BracketExpression expr = new BracketExpression("Total #{bindings.Amount.inputValue} in #{currency.code}", "");

            Assert.False(expr.IsLiteralExpression);
            Assert.Equal(
                new[] { ExpressionPart.PartType.Literal, ExpressionPart.PartType.ControlBinding,
                        ExpressionPart.PartType.Literal, ExpressionPart.PartType.Unknown },
                expr.ExpressionParts.Select(p => p.Type).ToArray());
            Assert.Equal(new[] { "Amount", "inputValue" }, expr.ExpressionParts[1].Particles);
            // A token of no known kind is kept as written.
            Assert.Equal("Total <Amount> in #{currency.code}", expr.Result);
        }

        [Fact]
        public void UnclosedTokenStaysLiteralAndResultsFollowTheDefaultsType()
        {
            BracketExpression unclosed = new BracketExpression("A #{bindings.X", "");
            Assert.True(unclosed.IsLiteralExpression);
            Assert.Equal("A #{bindings.X", unclosed.ExpressionParts.Single().Value);

            // The literal is read as the default's type: "42" parses as the int 42, while "4.2" is
            // not an int, so the result is the default 7.
            Assert.Equal(42, new BracketExpression("42", 7).Result);
            Assert.Equal(7, new BracketExpression("4.2", 7).Result);
            // "TRUE" becomes the boolean true because the default is a bool, and the empty text on
            // the next line yields the default "dflt" unchanged.
            Assert.Equal(true, new BracketExpression("TRUE", false).Result);
            Assert.Equal("dflt", new BracketExpression("", "dflt").Result);
        }

        [Fact]
        public void EachBracketedSegmentIsKeptWhole()
        {
            BracketExpression expr = new BracketExpression("#{bindings.T.[a.b].[c]}", "");
            // Dots inside square brackets do not split particles, so [a.b] stays one particle next
            // to T and [c].
            Assert.Equal(new[] { "T", "[a.b]", "[c]" }, expr.ExpressionParts.Single().Particles);
        }
    }
}
