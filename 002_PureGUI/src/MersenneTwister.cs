namespace LibPVP
{
	/// <summary>
	/// MT19937 generator: the same seed gives the same numbers, so battles and their replays draw
	/// alike.
	/// </summary>
	public class MersenneTwister
	{
		const int N = 624;
		const int M = 397;
		const uint MATRIX_A = 0x9908b0dfu;
		const uint UPPER_MASK = 0x80000000u;
		const uint LOWER_MASK = 0x7fffffffu;

		readonly uint[] _mt = new uint[N];
		int _mti;

		public MersenneTwister(uint seed)
		{
			_mt[0] = seed;
			for (_mti = 1; _mti < N; _mti++)
			{
				_mt[_mti] = 1812433253u * (_mt[_mti - 1] ^ (_mt[_mti - 1] >> 30)) + (uint)_mti;
			}
		}

		uint GenRandInt32()
		{
			uint y;
			if (_mti >= N)
			{
				int kk;
				for (kk = 0; kk < N - M; kk++)
				{
					y = (_mt[kk] & UPPER_MASK) | (_mt[kk + 1] & LOWER_MASK);
					_mt[kk] = _mt[kk + M] ^ (y >> 1) ^ ((y & 1u) * MATRIX_A);
				}
				for (; kk < N - 1; kk++)
				{
					y = (_mt[kk] & UPPER_MASK) | (_mt[kk + 1] & LOWER_MASK);
					_mt[kk] = _mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1u) * MATRIX_A);
				}
				y = (_mt[N - 1] & UPPER_MASK) | (_mt[0] & LOWER_MASK);
				_mt[N - 1] = _mt[M - 1] ^ (y >> 1) ^ ((y & 1u) * MATRIX_A);
				_mti = 0;
			}
			y = _mt[_mti++];
			y ^= y >> 11;
			y ^= (y << 7) & 0x9d2c5680u;
			y ^= (y << 15) & 0xefc60000u;
			y ^= y >> 18;
			return y;
		}

		/// <summary>
		/// A number from 0 to int.MaxValue.
		/// </summary>
		public int Next()
		{
			return (int)(GenRandInt32() >> 1);
		}

		/// <summary>
		/// A number from minValue up to, not including, maxValue; minValue when the range is empty.
		/// </summary>
		public int Next(int minValue, int maxValue)
		{
			if (maxValue <= minValue)
			{
				return minValue;
			}
			return minValue + (int)(GenRandInt32() % (uint)((long)maxValue - minValue));
		}
	}
}
