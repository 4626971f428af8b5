/*
 * Exception that GridPage.DrawGrid throws when not even the first remaining shift column fits
 * across the grid area's width.
 */
using System;

namespace WelraVex
{
    public class PageWontFitException : Exception
    {
        public PageWontFitException()
        { }
        public PageWontFitException(String str)
            : base(str)
        { }
        public PageWontFitException(String str, Exception inner)
            : base(str, inner)
        { }
        /// <summary>
        /// Rebuilds the exception from serialized data through the base Exception constructor.
        /// </summary>
        protected PageWontFitException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
            : base(info, ctxt)
        { }
    }	
}
