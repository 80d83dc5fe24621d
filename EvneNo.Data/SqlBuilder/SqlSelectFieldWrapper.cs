namespace EvneNo.Data.SqlBuilder {
    public abstract class SqlSelectFieldWrapper : SqlSelectField {

        /// <summary>
        /// Composite format string from the subclass; its {0} placeholder receives Field.
        /// </summary>
        protected abstract string Wrapper { get; }

        protected SqlSelectFieldWrapper( SqlSelectFieldWrapper field ) : base( field ) { }

        protected SqlSelectFieldWrapper( string field, string alias = null ) : base( field, alias ) { }

        public override string GetProcessedField() {
            // With Wrapper "UPPER({0})" and Field "name", this returns "UPPER(name)".
            return string.Format( Wrapper, Field );
        }
    }
}
