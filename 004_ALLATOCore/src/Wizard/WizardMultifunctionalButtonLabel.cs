/*
 * Two labels for the wizard's multifunctional button: Next and Finish.
 */
namespace ALLATO.Core.Wizard
{
	public enum WizardMultifunctionalButtonLabel
	{
		Next,
		Finish
	}
}
