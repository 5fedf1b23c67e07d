/*
 * Clamp flag contract: a bool Value, Set, a Changed event, initialization and fetal-position
 * handle attachment.
 */
using System;
using NetClientLib;
using NetParamLibCS;

namespace FensaRel.Obstetrics.ClampServices
{
	public interface IClampFlagService
	{
		void AttachFetalPosition(ParameterDocValue<string> handle);
		bool Value { get; }
		event Action<bool> Changed;
		void Initialize(ParameterMaker pm, string listName);
		void Set(bool value);
	}
}
