/*
 * Base business error that carries Module, Operation and Code identifiers plus a string Parameters
 * map, which subclasses fill with details.
 */
using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Business.Exceptions
{
    public class BusinessException : Exception
    {
        

        #region Constructors

        public BusinessException()
            : this(null)
        {
        }

        public BusinessException(string message)
            : base(message)
        {
            Parameters = new Dictionary<string, string>();
        }
        #endregion

        #region Common Parameters

        public string Module
        {
            get;
            set;
        }

        public string Operation
        {
            get;
            set;
        }

        public string Code
        {
            get;
            set;
        }
        #endregion

        public Dictionary<string, string> Parameters { get; private set; }
    }
}
