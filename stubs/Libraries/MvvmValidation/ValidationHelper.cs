// Stand-in for MvvmValidation: rules are registered against a target (property expression, name or object) and
// ValidateAll evaluates every rule, collecting the messages of the failed ones.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace MvvmValidation
{
    public class RuleResult
    {
        private RuleResult(bool isValid, string errorText)
        {
            IsValid = isValid;
            ErrorText = errorText;
        }

        public bool IsValid { get; }
        public string ErrorText { get; }

        public static RuleResult Valid() => new RuleResult(true, null);

        public static RuleResult Invalid(string error) => new RuleResult(false, error);

        public static RuleResult Assert(bool condition, string errorMessage) => condition ? Valid() : Invalid(errorMessage);
    }

    public interface IValidationRule
    {
        object Target { get; }
        RuleResult Evaluate();
    }

    public record ValidationError(object Target, string ErrorText)
    {
        public override string ToString() => ErrorText;
    }

    public class ValidationResult
    {
        public ValidationResult(IEnumerable<ValidationError> errors)
        {
            ErrorList = errors.ToList();
        }

        public List<ValidationError> ErrorList { get; }

        public bool IsValid => ErrorList.Count == 0;

        public override string ToString() => string.Join(Environment.NewLine, ErrorList.Select(e => e.ErrorText));
    }

    public class ValidationHelper
    {
        private readonly List<IValidationRule> _rules = new List<IValidationRule>();

        public IValidationRule AddRule(Expression<Func<object>> target, Func<RuleResult> validateDelegate)
        {
            return AddRule(NomeDoAlvo(target), validateDelegate);
        }

        public IValidationRule AddRule(object target, Func<RuleResult> validateDelegate)
        {
            var regra = new Regra(target, validateDelegate);
            _rules.Add(regra);
            return regra;
        }

        public IValidationRule AddRule(Func<RuleResult> validateDelegate) => AddRule((object)null, validateDelegate);

        // Fails when the value is null, or an empty or blank string.
        public IValidationRule AddRequiredRule(Expression<Func<object>> target, string errorMessage)
        {
            var valor = target.Compile();
            return AddRule(NomeDoAlvo(target), () =>
            {
                var v = valor();
                return RuleResult.Assert(v != null && !(v is string s && string.IsNullOrWhiteSpace(s)), errorMessage);
            });
        }

        /// <summary>
        /// Unlike MvvmValidation's ValidateAll, this one keeps no per-target results for later
        /// reads and raises no ResultChanged event. It only builds a new ValidationResult from the
        /// failed rules' messages, in the order the rules were added.
        /// </summary>
        public ValidationResult ValidateAll()
        {
            var erros = new List<ValidationError>();
            foreach (var regra in _rules)
            {
                var resultado = regra.Evaluate();
                if (!resultado.IsValid)
                {
                    erros.Add(new ValidationError(regra.Target, resultado.ErrorText));
                }
            }
            return new ValidationResult(erros);
        }

        private static string NomeDoAlvo(Expression<Func<object>> target)
        {
            var corpo = target.Body is UnaryExpression u ? u.Operand : target.Body;
            return corpo is MemberExpression m ? m.Member.Name : corpo.ToString();
        }

        private class Regra : IValidationRule
        {
            private readonly Func<RuleResult> _validar;

            public Regra(object target, Func<RuleResult> validar)
            {
                Target = target;
                _validar = validar;
            }

            public object Target { get; }

            public RuleResult Evaluate() => _validar() ?? RuleResult.Valid();
        }
    }
}
