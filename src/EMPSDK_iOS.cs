/*
 * An EMPSDK subclass that declares no members of its own.
 */
using UnityEngine;

public class EMPSDK_iOS : EMPSDK {
}
