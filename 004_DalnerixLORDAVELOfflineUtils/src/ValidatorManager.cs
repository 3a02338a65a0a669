/*
 * Keeps a static map from each container control to the required-field validators registered with
 * it. A container's list is created on its first Register and removed when UnRegister empties it.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dalnerix.LORDAVEL.Offline.Utils
{
	public static class ValidatorManager
	{
		static Dictionary<ContainerControl, List<RequiredFieldValidator>> validatorDictionary = new Dictionary<ContainerControl, List<RequiredFieldValidator>>();

		public static void Register(RequiredFieldValidator validator, ContainerControl container)
		{
			if (!validatorDictionary.ContainsKey(container))
				validatorDictionary.Add(container, new List<RequiredFieldValidator>());

			validatorDictionary[container].Add(validator);
		}

		public static void UnRegister(RequiredFieldValidator validator, ContainerControl container)
		{
			// UnRegister and GetValidators use the indexer, so a container that was never
			// registered throws KeyNotFoundException.
			List<RequiredFieldValidator> validators = validatorDictionary[container];
			validators.Remove(validator);

			if (validators.Count == 0)
			{
				validatorDictionary.Remove(container);
			}

		}

		public static List<RequiredFieldValidator> GetValidators(ContainerControl container)
		{
			return validatorDictionary[container];
		}
	}
}
