/*
 * Wraps a numeric error code and a source name in an application exception.
 */
using System;


namespace LANLETIX.DataCollection.EZConfig{
	public class EZConfigException : System.ApplicationException{
		public EZC_ErrValues ErrNum{
			get{return(errNum);}
		}
		//ClassConstructor
		public EZConfigException(string desc, int num, string source) : base(desc){
			// The cast accepts any int, even one with no named EZC_ErrValues member.
			errNum = (EZC_ErrValues)num;
			this.Source = source;
		}
		private EZC_ErrValues errNum;
	}
}
