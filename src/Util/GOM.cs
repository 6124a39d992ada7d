/*
 * Works on 3x3 float matrices and directions. StrDGradWC sorts three principal values with their
 * axes in descending order, builds a frame from the largest and smallest axes with OrthoBasisXZ,
 * and rotates the diagonal tensor into world axes with Transpose and Transform. AzPlOfVector and
 * VectorOfA convert between directions and angles in radians, and OrthoBasisZA builds a frame
 * around a given third axis.
 */
using System;
using Slb.Ocean.Geometry;

namespace TT.Util
{
	public class GOM
	{
		public static float[,] StrDGradWC(float s1, float s2, float s3, 
			Vector3 v1, Vector3 v2, Vector3 v3)
		{
			float[] s = new float[3];
			Vector3[] v = new Vector3[3];
			float[,] Lamda1 = new float[3, 3];
			float[,] A = new float[3, 3];
			float[,] B = new float[3, 3];
			float[,] Lamda2 = new float[3, 3];
			
			s[0] = s1; s[1] = s2; s[2] = s3;
			v[0] = v1; v[1] = v2; v[2] = v3;
			// Swaps when s[i] is not greater than s[j]; Interlocked.Exchange stores s[i] in s[j]
			// and returns the old s[j]. Values 1, 3, 2 end as 3, 2, 1, with the vectors following.
			for(int i=0; i<2; i++){
				for(int j=i+1; j<3; j++) {
					if( s[i] > s[j] ){
						continue;
					}
					else{
						s[i] = System.Threading.Interlocked.Exchange(ref s[j], s[i]);
						v[i] = System.Threading.Interlocked.Exchange<Vector3>(ref v[j], v[i]);
					}
				}
			}
      
			Lamda1[0, 0] = s[0];
			Lamda1[1, 1] = s[1];
			Lamda1[2, 2] = s[2];

			// The middle axis is rebuilt as the normalized cross product; x and z are used as
			// given, so A is a rotation only when they are unit length and perpendicular.
			A = OrthoBasisXZ(v[0], v[2]);
			B = Transpose(A);
			// Transform computes R M Rᵀ; with R = Aᵀ this gives Aᵀ Λ A, the diagonal tensor in
			// world coordinates.
			Lamda2 = Transform(Lamda1, B);
     
			return Lamda2;
		}

		public static float[,] OrthoBasisXZ(Vector3 x, Vector3 z) 
		{
			float[,] xyz = new float[3, 3];
			Vector3 y = Vector3.Cross(z, x);
			y = y.ToNormalized();
			xyz[0, 0] = (float) x.X;
			xyz[0, 1] = (float) x.Y;
			xyz[0, 2] = (float) x.Z;
			xyz[1, 0] = (float) y.X;
			xyz[1, 1] = (float) y.Y;
			xyz[1, 2] = (float) y.Z;
			xyz[2, 0] = (float) z.X;
			xyz[2, 1] = (float) z.Y;
			xyz[2, 2] = (float) z.Z;
			return xyz;
		}

		public static float[,] OrthoBasisZA(Vector3 z) 
		{
			float a1, p1;
			AzPlOfVector(out a1, out p1, z);
			// x lies horizontal, a quarter turn counterclockwise from z's azimuth, with π
			// subtracted when z points down.
			float a2 = a1 + 1.5707964f;
			if (z.Z < 0.0)
				a2 -= 3.1415927f;
			Vector3 x = VectorOfA(a2);
			Vector3 y = Vector3.Cross(z, x);
			y = y.ToNormalized();
			float[,] xyz = new float[3, 3];
			xyz[0, 0] = (float) x.X;
			xyz[0, 1] = (float) x.Y;
			xyz[0, 2] = (float) x.Z;
			xyz[1, 0] = (float) y.X;
			xyz[1, 1] = (float) y.Y;
			xyz[1, 2] = (float) y.Z;
			xyz[2, 0] = (float) z.X;
			xyz[2, 1] = (float) z.Y;
			xyz[2, 2] = (float) z.Z;
			return xyz;
		}

		public static void AzPlOfVector(out float a, out float p, Vector3 v) 
		{
			double x = v.X;
			double y = v.Y;
			double z = v.Z;
			double f4 = (float) Math.Sqrt(x * x + y * y + z * z);
			x /= f4;
			y /= f4;
			z /= f4;
			// Azimuth runs counterclockwise from +x in [0, 2π); plunge is never negative, and a
			// downward vector is reported by its opposite, so (0, -1, -1) gives a = π/2 and p =
			// π/4.
			double f = Math.Abs(x) > 0.0 ? (float) Math.Atan(Math.Abs(y / x)) : (y > 0.0 ? 1.5707963267948966 : -1.5707963267948966);
			double f5 = x * y;
			if (f5 > 0.0) 
			{
				if (x < 0.0)
					f = 3.1415926535897931 + f;
			}
			else if (x > 0.0)
				f = 6.2831853071795862 - f;
			else
				f = 3.1415926535897931 - f;
			double f2 = Math.Abs(z);
			double f3 = 1.5707963267948966 - Math.Acos(f2);
			if (z < 0.0) 
			{
				f3 = Math.Acos(z) - 1.5707963267948966;
				f -= 3.1415926535897931;
			}
			if (f < 0.0)
				f += 6.2831853071795862;
			a = (float) f;
			p = (float) f3;
		}

		public static Vector3 VectorOfA(float a) 
		{
			Vector3 v = new Vector3(Math.Cos(a), Math.Sin(a), 0.0);
			return v.ToNormalized();
		}

		public static float[,] Transpose(float[,] inMat) 
		{
			float[,] R = new float[3, 3];
			for (int i = 0; i < 3; i++) 
			{
				for (int j = 0; j < 3; j++) 
					R[i, j] = inMat[j, i];
			}
			return R;
		}

		public static float[,] Transform(float[,] inMat, float[,] R) 
		{
			float[,] outMat = new float[3, 3];
			for (int i = 0; i < 3; i++) 
			{
				for (int j = 0; j < 3; j++) 
				{
					for (int k = 0; k < 3; k++) 
					{
						// Sums over k and l into a zeroed new array, giving outMat = R · inMat ·
						// Rᵀ.
						for (int l = 0; l < 3; l++) 
							outMat[i, j] += R[i, k] * R[j, l] * inMat[k, l];
					}
				}
			}
			return outMat;
		}
	}
}
