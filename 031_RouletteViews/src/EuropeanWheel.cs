/*
 * Builds one result marker per pocket of a 37-pocket wheel, reading pockets in the table's order
 * around the rim. Each marker is a child of the wheel, stored and named by its pocket number, so
 * the winning number indexes straight to its marker.
 */
using UnityEngine;

namespace Roulette.Views
{
    public class EuropeanWheel : Wheel
    {
        // 순서대로 숫자를 등록시키면 됩니다.
        readonly byte[] numbers = new byte[]
        {
            // 0
            0, 32, 15, 19, 4, 21, 2, 25, 17, 34, 6, 27, 13, 36, 
            // 14 이상
            11, 30, 8, 23, 10, 5, 24, 16, 33, 1, 20, 14, 31, 9, 22, 18, 29, 7, 28, 12, 35, 3, 26 
        };
        // 유럽은 배팅금액이 35배입니다. 명시적으로 드러내기 위해 수치상수로 정의합니다.
        public int Payout = 35;

        void Start()
        {
            resultCheckerObject = new GameObject[numbers.Length];
            for (int i = 0; i < numbers.Length; i++)
            {
                int number = numbers[i];
                // The slot is the pocket number, not the loop index; this fills every slot because
                // the table lists each of 0–36 exactly once.
                resultCheckerObject[number] = new GameObject("resultchecker");
                resultCheckerObject[number].transform.SetParent(transform);
                resultCheckerObject[number].transform.localPosition = new  Vector3(0, 0.215f, 0);
                // Integer division: i = 1 gives 180 + 360/37 = 189 degrees, and i = 36 gives 180 +
                // 12960/37 = 530.
                resultCheckerObject[number].transform.RotateAround(transform.position, Vector3.up,
                    180 + i * 360 / numbers.Length);
                resultCheckerObject[number].name = number.ToString();
            }
        }
    }
}
