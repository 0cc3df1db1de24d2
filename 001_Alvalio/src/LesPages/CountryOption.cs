/*
 * Plain data holders pairing each country with the withdrawal methods offered there, with no
 * behaviour of their own.
 */
using System.Collections.Generic;

namespace Alvalio.LesPages
{
    public class CountryOption
    {
        public string Name { get; set; }
        public string Code { get; set; }

        /// <summary>
        /// Not initialised here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<WithdrawMethod> Methods { get; set; }
    }

    public class WithdrawMethod
    {
        public string Name { get; set; }  
        public string ModeCode { get; set; } 
        public string Icon { get; set; }   
    }

}
