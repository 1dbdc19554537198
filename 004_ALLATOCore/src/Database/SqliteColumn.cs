using System;
using System.Data;

namespace ALLATO.Core.Database
{
    /// <summary>
    /// データベースのカラム情報を扱う
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "+ctrl flow;+rename", Exclude = false, ApplyToMembers = true)]
    public class SqliteColumn
    {
        /// <summary>
        /// カラム名
        /// </summary>
        public string Name;

        /// <summary>
        /// カラムの型
        /// </summary>
        public DbType Type;
    }
}
