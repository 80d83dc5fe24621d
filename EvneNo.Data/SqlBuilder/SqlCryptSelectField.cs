/*
 * Abstract select field that carries a Password alongside the wrapped field: the copy constructor
 * rejects null and copies the password, while the string constructor leaves Password unset.
 */
using System;

namespace EvneNo.Data
{
    namespace SqlBuilder
    {
        public abstract class SqlCryptSelectField : SqlSelectFieldWrapper
        {
            public string Password { get; set; }

            protected SqlCryptSelectField(SqlCryptSelectField field)
                : base(field)
            {
                if (field == null)
                    throw new ArgumentNullException(nameof(field));
                Password = field.Password;
            }

            protected SqlCryptSelectField(string field, string alias = null)
                : base(field, alias)
            {
            }
        }
    }
}
