/*
 * Declares an empty internal class that holds no members or logic.
 */
namespace Console.Common.ControlLogic
{
	using System;
	using System.Windows.Forms;

	internal class ControlLogicThird 
	{
	}
}
