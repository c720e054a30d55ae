/*
 * Declares an empty GameBehaviour component with no members of its own.
 */
using UnityEngine;

public class SealExchangeItem : GameBehaviour
{
}
