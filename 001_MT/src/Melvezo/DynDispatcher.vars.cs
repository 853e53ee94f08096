using UnityEngine;

namespace Melvezo
{
}
