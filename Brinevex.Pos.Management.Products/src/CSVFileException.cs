/*
 * An exception that carries only a message, with no extra data.
 */
using System;

namespace Brinevex.Pos.Management.Products
{
    public class CSVFileException : Exception
    {
        public CSVFileException(string message) : base(message)
        {
        }
    }
}
