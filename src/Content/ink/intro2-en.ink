I'm leaving Syria. I'm going to Europe.
Majd = It's dangerous, Nour.
I know. But staying is even more dangerous.
Majd = Then write to me every day.
I promise.
-> END
