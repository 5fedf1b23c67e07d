/*
 * Plain data for one step: index, duration and a random-duration flag.
 */
using System;
using ElteNoPublic.Tools;

namespace FensaRel
{
	public class CtgStep
	{
   public int Index {get;set;}
   public bool RandomDuration {get;set;}
   public int Duration {get;set;}
   }
}
