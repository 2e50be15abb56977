Hi Majd! It's Nour, from the café last night.
Majd = Nour! Good to hear from you. How are you?
[wait 1s]
I'm fine. I wanted to say goodbye.
Majd = Goodbye? Where are you going?
-> END
