/*
 * Pairs a generated SQL string with a three-way outcome: found all, some or none.
 */
namespace ALLATO.Core.Filters {
    public class SQLQueryGeneratorResult {
        public QueryResult Result { get; set; }
        public string SQLString { get; set; }
        public enum QueryResult { FoundAll, FoundSome, FoundNone }
    }
}
