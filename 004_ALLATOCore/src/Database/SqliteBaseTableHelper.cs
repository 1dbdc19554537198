using System.Data;
using System.IO;

namespace ALLATO.Core.Database
{
    /// <summary>
    /// データベースのテーブルのヘルパー
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "+ctrl flow;+rename", Exclude = false, ApplyToMembers = true)]
    public abstract class SqliteBaseTableHelper
    {
        /// <summary>
        /// テーブル名
        /// sqliteから変更時はセットすること
        /// </summary>
        public string Name
        {
            get
            {
                // A tableName that is still empty counts as never set, so reading Name throws
                // until a derived class or caller assigns it.
                if (tableName == string.Empty)
                {
                    throw new InvalidDataException("Table name not defined");
                }

                return this.tableName;
            }

            set
            {
                this.tableName = value;
            }
        }

        /// <summary>
        /// セットされているテーブル名
        /// </summary>
        private string tableName = string.Empty;

        
        /// <summary>
        /// テーブルプロパティ一式を初期化する
        /// </summary>
        protected abstract void InitializeProperties();

        /// <summary>
        /// A column of this table, its name led by the table alias.
        /// </summary>
        protected SqliteColumn Column(string argName, DbType argType)
        {
            return new SqliteColumn { Name = tableAlias + argName, Type = argType };
        }

        /// <summary>
        /// テーブルエイリアス
        /// API用
        /// </summary>
        public readonly string tableAlias = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="argTableAlias">テーブルに別名を付ける場合</param>
        public SqliteBaseTableHelper(string argTableAlias = null)
        {
            if (argTableAlias != null)
            {
                // The trailing dot lets the alias be put straight in front of a column name. For
                // example, "t" becomes "t.".
                tableAlias = argTableAlias + ".";
            }

            // This virtual call runs before the derived constructor body, so the derived class's
            // own fields are not yet assigned here. tableAlias is already set.
            this.InitializeProperties();
        }
    }
}
