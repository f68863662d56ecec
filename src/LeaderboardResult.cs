/*
 * Holds one downloaded leaderboard row: global rank, user, score, plus the wave and map seed
 * uploaded as score details.
 */
using Steamworks;

namespace IslandDefence
{
	public class LeaderboardResult
	{
		public CSteamID UserId;
		public int Rank;
		public int Score;
		public int WaveReached;
		public int Seed;

		public LeaderboardResult(int rank, CSteamID userId, int score, int waveReached, int seed)
		{
			Rank = rank;
			UserId = userId;
			Score = score;
			WaveReached = waveReached;
			Seed = seed;
		}
	}
}
