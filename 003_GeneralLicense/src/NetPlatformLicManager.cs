/*
 * A MonoBehaviour whose Start and Update have no body.
 */
using UnityEngine;

namespace GeneralLicense
{
    public class NetPlatformLicManager : MonoBehaviour
    {
        void Start()
        {

        }

        void Update()
        {

        }
    }
}
