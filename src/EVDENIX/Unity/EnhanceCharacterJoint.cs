/*
 * Empty component whose only role is to make Unity require a CharacterJoint on the same object.
 */
using UnityEngine;

namespace EVDENIX.Unity
{
	[RequireComponent(typeof(CharacterJoint))]
	public class EnhanceCharacterJoint : MonoBehaviour
	{

	}
}
